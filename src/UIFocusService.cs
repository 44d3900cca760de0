/*
 * Keeps UI focus requests keyed by id in static state. While any request is held the cursor is
 * unlocked and visible, and time is paused if at least one request asks for it; with none, the
 * cursor is locked and hidden and time runs at 1. Each change recomputes this from the whole set
 * and raises OnFocusChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    public static class UIFocusService
    {
        // id → request. Нет лишнего счётчика, нет "задвоений" и ложных Release
        private static readonly Dictionary<string, FocusRequest> _activeRequests = new();

        public static bool IsFocused => _activeRequests.Count > 0;

        public static event Action<bool> OnFocusChanged;

        // ─── Public API ──────────────────────────────────────

        public static void Request(FocusRequest request)
        {
            // A duplicate id is ignored, so the first request's PauseTime stays in force; a null
            // id makes the dictionary throw.
            if (_activeRequests.ContainsKey(request.Id))
            {
                Debug.LogWarning($"[UIFocusService] '{request.Id}' уже держит фокус");
                return;
            }

            _activeRequests[request.Id] = request;
            Debug.Log($"[UIFocusService] Request '{request.Id}' | total={_activeRequests.Count}");
            Apply();
        }

        public static void Release(string id)
        {
            // Remove returns false for an id that is not held, leaving the state untouched.
            if (!_activeRequests.Remove(id))
            {
                // Закрытие панели без Request — не ошибка, просто лог
                Debug.LogWarning($"[UIFocusService] Release '{id}' — запроса не было");
                return;
            }

            Debug.Log($"[UIFocusService] Release '{id}' | total={_activeRequests.Count}");
            Apply();
        }

        /// <summary>
        /// Аварийный сброс — если что-то пошло не так.
        /// Очищает ВСЕ запросы разом.
        /// </summary>
        public static void ReleaseAll()
        {
            _activeRequests.Clear();
            Apply();
            Debug.Log("[UIFocusService] ReleaseAll");
        }

        // ─── Private ─────────────────────────────────────────

        private static void Apply()
        {
            bool focused = _activeRequests.Count > 0;

            // timeScale = 0 если хоть один запрос просит паузы
            bool pause = false;
            foreach (var req in _activeRequests.Values)
            {
                if (req.PauseTime) { pause = true; break; }
            }

            Cursor.lockState = focused ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = focused;
            // Example: A pausing and B not gives 0; once A is released time runs at 1 while the
            // cursor stays free for B. Any timeScale set elsewhere is overwritten on each call.
            Time.timeScale = focused && pause ? 0f : 1f;

            // Raised on every change, even when the focused value itself stays the same.
            OnFocusChanged?.Invoke(focused);
        }

        // ─── Request struct ───────────────────────────────────

        public readonly struct FocusRequest
        {
            public readonly string Id;
            public readonly bool PauseTime;

            /// <summary>
            /// A request pauses time unless told otherwise.
            /// </summary>
            public FocusRequest(string id, bool pauseTime = true)
            {
                Id = id;
                PauseTime = pauseTime;
            }
        }
    }
}
