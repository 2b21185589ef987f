/*
 * Declares plain Vector3 fields on the generator, on each web (a center, a forward direction and
 * two projection axes) and on each anchor (a position and a projection).
 */
using UnityEngine;
namespace Dalberel.SpiderwebGeneratorExtension
{
    public partial class SpiderwebGenerator
    {
        public Vector3 m_lockedPosition;

        public partial class SpiderWeb
        {
            public Vector3 m_center;
            public Vector3 m_forward;
            public Vector3 m_projX;
            public Vector3 m_projY;

            public partial class Anchor
            {
                public Vector3 m_position;
                public Vector3 m_proj;
            }
        }
    }
}
