// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Renderer): cameras, kept as
// an entity's component, giving the projection-view matrix.
using System.Numerics;

namespace Solribex.Apresentacao.Engine3D.Renderer;

public abstract class Camera
{
	public Matrix4x4 GetProjectionViewMatrix(Transform cameraWorld)
	{
		Matrix4x4.Invert(cameraWorld.Matrix, out var view);
		return view * GetProjectionMatrix();
	}

	protected abstract Matrix4x4 GetProjectionMatrix();
}

public class PerspectiveCamera : Camera
{
	private readonly float fieldOfView;
	private readonly float aspectRatio;
	private readonly float nearPlane;
	private readonly float farPlane;

	public PerspectiveCamera(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
	{
		this.fieldOfView = fieldOfView;
		this.aspectRatio = aspectRatio;
		this.nearPlane = nearPlane;
		this.farPlane = farPlane;
	}

	protected override Matrix4x4 GetProjectionMatrix() => Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane);
}
