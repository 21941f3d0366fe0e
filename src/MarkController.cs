/*
 * Keeps an entity turned toward a camera entity. Once SetCamera has supplied a camera, each update
 * points this entity's local transform at the camera's world position, with Y as up. Before that,
 * updates leave the transform untouched. Two static helpers convert between quaternions and x, y
 * and z angles in radians.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using System.Numerics;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    internal sealed class MarkController : Behaviour
    {
        private Entity? camera;

        public override void OnUpdate()
        {
            if (camera.HasValue)
            {
                ref TransformComponent cameraTransform = ref camera.Value.Get<TransformComponent>();
                ref TransformComponent transform = ref Get<TransformComponent>();
                // Runs every update, so the mark keeps facing the camera as either of them moves.
                transform.localTransform.LookAt(cameraTransform.worldTransform.Position, new Vector3(0, 1, 0));
            }
        }

        public void SetCamera(Entity camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Combines the half-angle sines and cosines of all three components, with v.X as rotation
        /// about x, v.Y about y and v.Z about z, all in radians. A zero vector gives the identity
        /// (W=1, X=Y=Z=0).
        /// </summary>
        private static Quaternion ToQuaternion(Vector3 v)
        {
            float cy = (float)Math.Cos(v.Z * 0.5);
            float sy = (float)Math.Sin(v.Z * 0.5);
            float cr = (float)Math.Cos(v.Y * 0.5);
            float sr = (float)Math.Sin(v.Y * 0.5);
            float cp = (float)Math.Cos(v.X * 0.5);
            float sp = (float)Math.Sin(v.X * 0.5);

            return new Quaternion
            {
                W = cp * cr * cy + sp * sr * sy,
                X = sp * cr * cy - cp * sr * sy,
                Y = cp * sr * cy + sp * cr * sy,
                Z = cp * cr * sy - sp * sr * cy
            };
        }

        /// <summary>
        /// Reverses ToQuaternion, returning rotation about x, y and z in radians, in X, Y and Z.
        /// </summary>
        private static Vector3 ToEulerAngles(Quaternion q)
        {
            Vector3 angles = new Vector3();

            // Roll (x-axis rotation)
            double sinr_cosp = 2f * (q.W * q.X + q.Y * q.Z);
            double cosr_cosp = 1f - 2f * (q.X * q.X + q.Y * q.Y);
            angles.X = (float)Math.Atan2(sinr_cosp, cosr_cosp);

            // Pitch (y-axis rotation)
            double sinp = 2f * (q.W * q.Y - q.Z * q.X);
            // Rounding can push sinp slightly past ±1, where Asin would return NaN. Clamping keeps
            // the result finite at ±π/2, with sinp's sign.
            if (Math.Abs(sinp) >= 1)
            {
                angles.Y = (float)Math.CopySign(Math.PI / 2, sinp); // Use 90 degrees if out of range
            }
            else
            {
                angles.Y = (float)Math.Asin(sinp);
            }

            // Yaw (z-axis rotation)
            double siny_cosp = 2f * (q.W * q.Z + q.X * q.Y);
            double cosy_cosp = 1f - 2f * (q.Y * q.Y + q.Z * q.Z);
            angles.Z = (float)Math.Atan2(siny_cosp, cosy_cosp);

            return angles;
        }
    }
}
