// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D): a position, rotation and
// scale, with the maths done by System.Numerics.
using System.Numerics;

namespace Solribex.Apresentacao.Engine3D;

public struct Transform
{
	public Vector3 Position;
	public Quaternion Rotation;
	public Vector3 Scale;

	public Transform()
	{
		Position = Vector3.Zero;
		Rotation = Quaternion.Identity;
		Scale = Vector3.One;
	}

	public readonly Matrix4x4 Matrix => Matrix4x4.CreateScale(Scale) * Matrix4x4.CreateFromQuaternion(Rotation) * Matrix4x4.CreateTranslation(Position);

	// Local -Z ends up pointing at the target, as an OpenGL camera looks.
	public void LookAt(Vector3 target, Vector3 up)
	{
		Rotation = Quaternion.CreateFromRotationMatrix(Matrix4x4.CreateWorld(Vector3.Zero, target - Position, up));
	}

	public readonly Transform Blend(Transform other, float t)
	{
		return new Transform
		{
			Position = Vector3.Lerp(Position, other.Position, t),
			Rotation = Quaternion.Slerp(Rotation, other.Rotation, t),
			Scale = Vector3.Lerp(Scale, other.Scale, t)
		};
	}
}
