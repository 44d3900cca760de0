using UnityEngine;
using UnityEngine.Audio;

namespace TheRebirthKnight.Host
{
    /// <summary>The data assets a project would hold (ScriptableObjects with plain values) and the shared mixer.</summary>
    public static partial class Data
    {
        static AudioMixer _mixer;

        public static AudioMixer Mixer
        {
            get
            {
                if (_mixer != null) return _mixer;
                _mixer = new AudioMixer { name = "MainMixer" };
                foreach (string g in new[] { "Master", "Music", "Ambience", "SFX" }) _mixer.AddGroup(g);
                return _mixer;
            }
        }

        public static void Reset() { _mixer = null; }

        public static CharacterStatsSO Hero(string name, float health, float damage, int scoreToHeir)
        {
            var so = ScriptableObject.CreateInstance<CharacterStatsSO>();
            so.name = name;
            so.characterName = name;
            so.maxHealth = health;
            so.damage = damage;
            so.moveSpeed = 5f;
            so.shiftSpeed = 8f;
            so.jumpForce = 2f;
            so.scoreToUnlockHeir = scoreToHeir;
            so.icon = Kit.Sprite(name + "_Icon");
            so.portrait = Kit.Sprite(name + "_Portrait");
            so.audioTakeDamage = new[] { Kit.Clip("TakeDamage", 0.4f) };
            return so;
        }

        public static CharacterStatsSO[] HeirChain() => new[]
        {
            Hero("Рыцарь", 100f, 25f, 300),
            Hero("Наследник", 110f, 30f, 400),
            Hero("Последний наследник", 120f, 35f, 500),
        };
    }
}
