/*
 * Moves a camera entity between a perspective pose and a high overhead pose, animating each switch
 * through a two-state machine. ChangeView flips the target view and raises a flag. On the next
 * update the ReadKey state consumes the flag and enters Animation, which blends the two stored
 * transforms each frame until t reaches 1. Zoom calls scale both the live transform and the stored
 * pose of the current view. All three public actions are ignored while an animation runs.
 */
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Apresentacao.Engine3D.Util;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

internal sealed class CameraController : Behaviour
{
    private bool changeView;
    private Transform cameraPerspective;
    private Transform cameraOrtographic;
    private float t;
    private StateMachine<CameraState> stateMachine;
    private CameraView cameraView = CameraView.Perspective;

    public override void OnCreate()
    {
        ref var transform = ref Get<TransformComponent>();
        transform.localTransform.Position = new(0, 6, 10);
        transform.localTransform.LookAt(new(0, 0, -3), new(0, 1, 0));

        // The starting pose is kept as the perspective end of later blends.
        cameraPerspective = transform.localTransform;

        cameraOrtographic = new Transform();
        cameraOrtographic.Position = new(0, 20, 0.1f);
        cameraOrtographic.LookAt(new(0, 0, -3), new(0, 1, 0));

        stateMachine = new StateMachine<CameraState>(
            new StateNode<CameraState>(
                CameraState.ReadKey,
                onEntry: static state =>
                {

                },
                onUpdate: state =>
                {
                    if (changeView)
                    {
                        state.CurrentState = CameraState.Animation;
                        changeView = false;
                    }
                },
                onExit: static state => { }
            ),
            new StateNode<CameraState>(
                CameraState.Animation,
                onEntry: state =>
                {
                    // Restarting at 0 makes every animation run the full blend between the two
                    // poses.
                    t = 0;
                },
                onUpdate: state =>
                {
                    // Clamping t to 1 makes the last blend use the end weight exactly, and the
                    // machine then goes back to ReadKey.
                    if (t >= 1)
                    {
                        t = 1;
                        state.CurrentState = CameraState.ReadKey;
                    }

                    ref var transform = ref Get<TransformComponent>();
                    // cameraView already holds the new view, so the blend runs from the other pose
                    // toward this one.
                    if (cameraView == CameraView.Perspective)
                    {
                        transform.localTransform = cameraOrtographic.Blend(cameraPerspective, t);
                    }
                    else
                    {
                        transform.localTransform = cameraPerspective.Blend(cameraOrtographic, t);
                    }

                    // Re-aiming after the blend keeps the camera pointed at the same spot
                    // throughout.
                    transform.localTransform.LookAt(new(0, 0, -3), new(0, 1, 0));
                    // t gains twice the frame delta, so a delta of 0.016 adds 0.032 and about 31
                    // frames bring t to 1.
                    t += Time.DeltaTime * 2.0f;
                },
                onExit: static state => { }
            )
        );

    }

    public override void OnUpdate()
    {
        stateMachine.Update();        
    }

    public void ChangeView()
    {
        // Ignoring requests during an animation keeps cameraView steady while a blend reads it.
        if (stateMachine.InState(CameraState.Animation))
            return;

        changeView = true;

        if (cameraView == CameraView.Perspective)
        {
            cameraView = CameraView.Ortographic;
        }
        else
        {
            cameraView = CameraView.Perspective;
        }
    }

    public void ZoomIn()
    {
        if (stateMachine.InState(CameraState.Animation))
            return;

        ref var transform = ref Get<TransformComponent>();        
        // Scaling by 0.9 pulls the camera toward the origin; for example, (0, 6, 10) becomes (0,
        // 5.4, 9).
        transform.localTransform.Position *= 0.9f;

        if (cameraView == CameraView.Perspective)
        {
            // The stored pose of the active view is scaled too, so a later view switch comes back
            // to the zoomed position.
            cameraPerspective.Position *= 0.9f;
        }
        else
        {
            cameraOrtographic.Position *= 0.9f;
        }
    }

    public void ZoomOut()
    {
        if (stateMachine.InState(CameraState.Animation))
            return;

        ref var transform = ref Get<TransformComponent>();        
        // 1.1 is not the inverse of 0.9, so zooming in and then out leaves the camera at 0.99 of
        // its old distance.
        transform.localTransform.Position *= 1.1f;

        if (cameraView == CameraView.Perspective)
        {
            cameraPerspective.Position *= 1.1f;
        }
        else
        {
            cameraOrtographic.Position *= 1.1f;
        }
    }
}
