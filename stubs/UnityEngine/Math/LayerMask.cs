// Stand-in for UnityEngine: LayerMask, a bit set of the 32 layers, and the layer-name table.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] table = new string[32];
        static LayerMask() => table[0] = "Default";

        public int value { get; set; }

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        // The host names the layers; "Default" is layer 0.
        public static void SetLayerName(int layer, string name) => table[layer] = name;

        public static int NameToLayer(string layerName) => System.Array.IndexOf(table, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
