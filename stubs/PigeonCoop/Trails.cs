// Stand-in for Pigeon Coop's trail renderers (PigeonCoopToolkit.Effects.Trails): holds the trail's colours
// and its emit state.
using System;
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    [Serializable]
    public class PCTrailRendererData
    {
        public Color SimpleColorOverLifeStart = Color.white;
        public Color SimpleColorOverLifeEnd = new Color(1f, 1f, 1f, 0f);
        public Gradient ColorOverLife = new Gradient();
    }

    public class TrailRenderer_Base : MonoBehaviour
    {
        public PCTrailRendererData TrailData = new PCTrailRendererData();
        public bool Emit = true;

        /// <summary>Drops the trail's points and sets whether it goes on emitting.</summary>
        public void ClearSystem(bool emitState)
        {
            Emit = emitState;
        }
    }

    /// <summary>The plain trail, for the host to add.</summary>
    public class Trail : TrailRenderer_Base
    {
    }
}
