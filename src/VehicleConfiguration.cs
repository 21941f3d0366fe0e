/*
 * Builds vehicle entities for a 3D scene from glTF models, and holds small configuration types and
 * enums used alongside them. LoadVehicle picks a model path by VehicleType, appends the model to
 * the scene and returns its root entity hidden, so callers must make it visible themselves. The
 * tractor and Spider3000 cases attach a script component whose TractorController is bound to the
 * entity before OnCreate runs. Spider3000 also gives each child named with the Point prefix a
 * particle emitter that starts stopped and invisible.
 */
using Arch.Core;
using Arch.Core.Extensions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;


namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    static class VehicleConfiguration
    {
        public static Entity LoadVehicle(Scene scene, VehicleType type)
        {
            // Stays a default entity if the type matches no case, and with the assert compiled out
            // that default entity is what gets returned.
            Entity vehicle = new Entity();
            switch (type)
            {
                case VehicleType.Arrow:
                    NodeData arrowData = ResourceLoader.LoadModel("Assets/Arrow.gltf");
                    vehicle = scene.Append(arrowData);
                    scene.SetVisible(vehicle, false);
                    break;
                case VehicleType.GenericTractor:
                    NodeData model = ResourceLoader.LoadModel("Assets/Tractor.gltf");
                    vehicle = scene.Append(model);
                    vehicle.Add(new ScriptComponet());
                    // The reference is taken after Add because adding a component can move the
                    // entity's storage in Arch, and writes through it go straight into the stored
                    // component.
                    ref ScriptComponet script = ref vehicle.Get<ScriptComponet>();
                    script.behaviour = new TractorController();
                    // SetEntity runs before OnCreate, so the controller already knows its entity
                    // when it initializes.
                    script.behaviour.SetEntity(vehicle);
                    script.behaviour.OnCreate();
                    scene.SetVisible(vehicle, false);
                    break;
                case VehicleType.Spider3000:
                    NodeData LightAgro = ResourceLoader.LoadModel("Assets/Spider3000.gltf");
                    vehicle = scene.Append(LightAgro);
                    vehicle.Add(new ScriptComponet());
                    ref ScriptComponet script2 = ref vehicle.Get<ScriptComponet>();
                    script2.behaviour = new TractorController();
                    script2.behaviour.SetEntity(vehicle);
                    script2.behaviour.OnCreate();

                    // Searches under the vehicle for entities whose names start with Point, and an
                    // empty list simply adds no emitters.
                    List<Entity> entities = scene.FindEntitiesStartsWith(vehicle, "Point");
                    for (int i = 0; i < entities.Count; i++)
                    {
                        Entity item = entities[i];
                        item.Add(new EmitterComponent() { Emitter = new Solribex.Apresentacao.Engine3D.Renderer.Emitter(50) });
                        ref EmitterComponent emitter = ref item.Get<EmitterComponent>();
                        emitter.Color = new Vector4(1.0f);
                        emitter.MinPosition = new Vector3(0.0f);
                        emitter.PositionRange = new Vector3(0.0f);
                        emitter.MinLife = 2.0f;
                        emitter.LifeRange = 1.0f;
                        emitter.MinVelocity = new Vector3(-0.2f, 1.0f, -0.2f);
                        emitter.VelocityRange = new Vector3(0.8f, 0.2f, 0.4f);
                        emitter.MinSize = 0.1f;
                        emitter.SizeRange = 0.03f;
                        // Emitters are created stopped and hidden, so other code must set Running
                        // and Visible before any particles show.
                        emitter.Running = false;
                        emitter.Visible = false;

                        ref TransformComponent transform = ref item.Get<TransformComponent>();
                        // A pitch of pi turns each emitter point half a turn about the X axis,
                        // which flips its local up direction.
                        transform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(0.0f, MathF.PI, 0.0f);
                    }
                    scene.SetVisible(vehicle, false);
                    break;
                default:
                    Debug.Assert(false, "Invalid vehicle...");
                    break;
            }

            return vehicle;
        }
    }


    struct InternalConfiguration
    {
        public int NumberOfSections { get; private set; }
        public bool DisplayImplement { get; private set; }

        public InternalConfiguration(int numberOfSections, bool displayImplement)
        {
            NumberOfSections = numberOfSections;
            DisplayImplement = displayImplement;
        }

        /// <summary>
        /// Returns true if the section count is fixed by the mechanics of the implement.
        /// </summary>
        public bool FixedSectionCount()
        {
            // A value of -1 marks a count that is not fixed, and any other value, zero included,
            // counts as fixed.
            return NumberOfSections != -1;
        }
    }


    enum CameraState
    {
        ReadKey,
        Animation
    }

    enum CameraView
    {
        Perspective,
        Ortographic
    }


    /// <summary>
    /// Each value selects one branch of LoadVehicle, and a value with no branch hits its assert.
    /// </summary>
    enum VehicleType
    {
        Arrow,
        GenericTractor,
        Spider3000
    }
}
