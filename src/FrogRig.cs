using UnityEngine;

namespace FrogCourier
{
    /// <summary>
    /// Минимальный визуальный узел жабы.
    /// </summary>
    internal sealed class FrogRig
    {
        /// <summary>
        /// Plain transform holder; HatBaseRotation keeps the hat's rest rotation.
        /// </summary>
        public Transform Visual;
        public Transform Hat;
        public Quaternion HatBaseRotation;
        public Transform CarryPoint;
    }
}
