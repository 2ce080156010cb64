using System;
using System.Runtime.CompilerServices;

namespace Evolution.Physics2D
{
    /// <summary>
    /// Informações detalhadas de contato de boca contra segmento do corpo da presa.
    /// </summary>
    public readonly struct BoneContactInfo
    {
        public readonly bool HasContact;
        public readonly int BoneIndex;
        public readonly Vector2D ContactPoint;
        public readonly Vector2D Normal;
        public readonly double Penetration;
        public readonly double SegmentProjectionT;

        public BoneContactInfo(bool hasContact, int boneIndex, Vector2D contactPoint, Vector2D normal, double penetration, double t)
        {
            HasContact = hasContact;
            BoneIndex = boneIndex;
            ContactPoint = contactPoint;
            Normal = normal;
            Penetration = penetration;
            SegmentProjectionT = t;
        }

        public static BoneContactInfo None => new BoneContactInfo(false, -1, Vector2D.Zero, Vector2D.Zero, 0.0, 0.0);
    }

    /// <summary>
    /// Colisor de segmentos de corpo parametrizados para predação.
    /// Trata a boca do predador contra segmentos ósseos reais da presa com margem dinâmica.
    /// </summary>
    public static class PredationSegmentCollider
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TestMouthToBoneContact(Vector2D mouthPos, double mouthRadius, VerletBone bone, int boneIndex, out BoneContactInfo contact)
        {
            contact = BoneContactInfo.None;
            if (bone.IsSevered) return false;

            Vector2D p1 = bone.JointA.Position;
            Vector2D p2 = bone.JointB.Position;

            Vector2D edgeVec = p2 - p1;
            double lengthSq = edgeVec.LengthSquared;
            // Collapsed bones below length 1e-3 are never hit.
            if (lengthSq < 1e-6) return false;

            // Projeção t no segmento, limitada a [0,1]
            double t = Vector2D.Dot(mouthPos - p1, edgeVec) / lengthSq;
            // Clamping makes the nearest point an endpoint when the mouth lies beyond either end,
            // so each bone acts as a capsule.
            t = Math.Clamp(t, 0.0, 1.0);

            Vector2D closestPt = p1 + edgeVec * t;
            Vector2D diff = mouthPos - closestPt;
            double distSq = diff.LengthSquared;

            // Margem dinâmica proporcional à largura do osso, com piso mínimo de 3.0
            double dynamicContactMargin = Math.Max(3.0, bone.Width * 14.0);
            double combinedRadius = mouthRadius + dynamicContactMargin;

            if (distSq <= combinedRadius * combinedRadius)
            {
                double dist = Math.Sqrt(Math.Max(1e-6, distSq));
                // A mouth exactly on the bone axis gets an arbitrary +Y normal.
                Vector2D normal = dist > 1e-4 ? diff / dist : Vector2D.UnitY;
                // The penetration is at most combinedRadius and stays positive within the contact
                // range.
                double penetration = combinedRadius - dist;

                contact = new BoneContactInfo(true, boneIndex, closestPt, normal, penetration, t);
                return true;
            }

            return false;
        }
    }
}
