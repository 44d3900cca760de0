/*
 * Draws a straight line each frame between two assigned transforms, tapering from the configured
 * width to 30% of it at the far end. Awake builds the LineRenderer on a separate root object.
 * LateUpdate copies both world positions into it, or hides it when either end is missing. Enabling
 * or disabling this component shows or hides the line, and OnDestroy removes the created object
 * together with its material.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class BeamRenderer : MonoBehaviour
    {
        [SerializeField] private float     _width = 0.05f;
        [SerializeField] private Color     _color = Color.white;

        private LineRenderer _line;

        private void Awake()
        {
            // Создаём LineRenderer на отдельном объекте без родителя
            // чтобы он не зависел от трансформации персонажа
            var go  = new GameObject("BeamRenderer_Line");
            go.transform.SetParent(null);
            // _line exists only after Awake has run, and SetColor, SetWidth and OnEnable all reach
            // into it.
            _line = go.AddComponent<LineRenderer>();

            _line.positionCount = 2;
            _line.useWorldSpace = true;
            _line.startWidth    = _width;
            // The end width is 30% of the start width, so a width of 0.05 ends at 0.015.
            _line.endWidth      = _width * 0.3f;
            _line.startColor    = _color;
            _line.endColor      = _color;
            _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _line.receiveShadows    = false;
            // Each instance gets its own material, which OnDestroy destroys along with the line
            // object.
            _line.material = new Material(Shader.Find("Sprites/Default"));
        }

        private void LateUpdate()
        {
            // When an end is missing, the line is hidden rather than left drawn at its last
            // positions.
            if (_from == null || _to == null)
            {
                _line.enabled = false;
                return;
            }
            _line.enabled = true;
            _line.SetPosition(0, _from.position);
            _line.SetPosition(1, _to.position);
        }

        [SerializeField] private Transform _from;
        [SerializeField] private Transform _to;

        public void SetPoints(Transform from, Transform to)
        {
            _from = from;
            _to   = to;
        }

        public void SetColor(Color color)
        {
            _color           = color;
            _line.startColor = color;
            _line.endColor   = color;
        }

        public void SetWidth(float width)
        {
            _width            = width;
            _line.startWidth  = width;
            _line.endWidth    = width * 0.3f;
        }

        public void SetActive(bool active)
        {
            // Не используем gameObject.SetActive — компонент продолжает жить
            // Только скрываем/показываем LineRenderer: switching this component off hides it
            // through OnDisable and keeps LateUpdate from showing it again.
            if (_line != null)
                enabled = active;
        }

        private void OnDestroy()
        {
            // Чистим связанный LineRenderer-объект. A scene unload may have destroyed it first.
            if (_line == null) return;
            Destroy(_line.material);
            Destroy(_line.gameObject);
        }

        private void OnDisable()
        {
            if (_line != null) _line.enabled = false;
        }

        private void OnEnable()
        {
            _line.enabled = true;
        }
    }
}
