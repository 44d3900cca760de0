// Stand-in for Cinemachine 3: the camera components and the input axis controller's list of axes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    /// <summary>
    /// This class is empty in this stub; Cinemachine's CinemachineCamera holds settings such as
    /// priority, follow target and lens.
    /// </summary>
    public class CinemachineCamera : MonoBehaviour { }
    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour { }

    public abstract class InputAxisControllerBase<T> : MonoBehaviour where T : class
    {
        [Serializable]
        public class Controller
        {
            public string Name;
            public T Input;
        }
        public List<Controller> Controllers = new List<Controller>();
    }

    public class CinemachineInputAxisController : InputAxisControllerBase<CinemachineInputAxisController.Reader>
    {
        [Serializable]
        public class Reader
        {
            /// <summary>
            /// This stub's Reader has only LegacyGain; Cinemachine's Reader also holds the input
            /// action or legacy axis to read.
            /// </summary>
            public float LegacyGain = 1f;
        }
    }
}
