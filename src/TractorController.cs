/*
 * Animates a tractor model. On creation it finds the front wheels, rear wheels and axle by exact
 * name in the entity tree, and collects the sprayer entities whose names start with "Point". Each
 * update spins the wheels at a rate set by the velocity and each wheel radius, and applies the
 * steering angle as yaw to the front wheels and axle. Spray sections switch ranges of sprayer
 * emitters, but only after ValidateNumberOfSections has accepted a section count.
 */
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using System.Collections.Generic;
using System.Numerics;
using Arch.Core;
using Arch.Relationships;
using Arch.Core.Extensions;
using Solribex.Apresentacao.Engine3D.Util;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    internal sealed class TractorController : Behaviour
    {
        private Entity? rodasFrontais;
        private Entity? rodasTraseiras;
        private Entity? eixo;

        /// <summary>
        /// The spin rate is velocity divided by radius, so the smaller front wheels turn faster
        /// than the rear ones.
        /// </summary>
        private float radiusF = 1.435f;
        private float radiusT = 1.945f;

        private float velocity;
        private float angleF;
        private float angleT;

        private float axisAngle;

        /// <summary>
        /// Accepted section counts; each divides 18, the total that SetSection splits into equal
        /// groups.
        /// </summary>
        private int[] numberOfSections = { 1, 2, 3, 6, 9, 18 };
        private int currentSectionCount;

        private List<Entity> sprayers = new List<Entity>();

        public override void OnCreate()
        {
            PrintEntityTree(entity);
            rodasFrontais = FindChildEntity(entity, "Rodas frontais");
            rodasTraseiras = FindChildEntity(entity, "Rodas traseiras");
            // Name order fixes the sprayer order that SetSection groups by; string ordering puts
            // Point10 before Point2.
            sprayers = Scene.CurrentScene.FindEntitiesStartsWith(entity, "Point").OrderBy(f => f.Get<TagComponent>().Name).ToList();
            for (int i = 0; i < sprayers.Count; i++)
            {
                var s = sprayers[i];
                System.Diagnostics.Debug.WriteLine($"{s.Get<TagComponent>().Name}");
            }
            eixo = FindChildEntity(entity, "Eixo");
        }

        public override void OnUpdate()
        {
            // Each update adds velocity / radius × frame time, with a minus sign. For example,
            // velocity 2.87 over the 1.435 front radius gives 2 radians per second, so the angle
            // decreases.
            angleF -= velocity / radiusF * Time.DeltaTime;
            angleT -= velocity / radiusT * Time.DeltaTime;

            if (rodasFrontais.HasValue)
            {
                ref TransformComponent pointTransform = ref rodasFrontais.Value.Get<TransformComponent>();
                // The front wheels combine the steering yaw with their spin, while the rear wheels
                // only spin.
                pointTransform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(axisAngle, angleF, 0f);
            }

            if (rodasTraseiras.HasValue)
            {
                ref TransformComponent pointTransform = ref rodasTraseiras.Value.Get<TransformComponent>();
                pointTransform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(0f, angleT, 0f);
            }

            if (eixo.HasValue)
            {
                ref TransformComponent pointTransform = ref eixo.Value.Get<TransformComponent>();
                pointTransform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(axisAngle, 0, 0f);
            }
        }

        public void SetVelocity(float velocity)
        {
            this.velocity = velocity;
        }

        public void SetAngleAxis(float axisAngle)
        {
            this.axisAngle = axisAngle;
        }

        /// <summary>
        /// Any count not in the list sets currentSectionCount to 0, which makes SetSection do
        /// nothing until a valid count is given.
        /// </summary>
        public bool ValidateNumberOfSections(int sectionCount)
        {
            bool result = numberOfSections.Contains(sectionCount);

            if (result)
            {
                this.currentSectionCount = sectionCount;
                return true;
            }
            else
            {
                this.currentSectionCount = 0;
                return false;
            }
        }

        public void SetSection(int number, bool enable)
        {
            if (currentSectionCount != 0 && sprayers.Count != 0)
            {
                // Sections are consecutive groups of 18 / count sprayers, numbered from 0. For
                // example, with 6 sections secLen is 3, and section 2 switches sprayers 6, 7 and
                // 8. The number must be below the count, and at least 18 sprayers must be present,
                // or indexing throws.
                int secLen = 18 / currentSectionCount;
                int start = number * secLen;
                for (int i = start; i < start + secLen; i++)
                {
                    sprayers[i].Get<EmitterComponent>().Running = enable;
                }
            }
        }

        /// <summary>
        /// Depth-first search that starts with root itself. It returns the first entity whose tag
        /// name equals name exactly, following the relationship's enumeration order, or null if
        /// none matches.
        /// </summary>
        private Entity? FindChildEntity(Entity root, string name)
        {
            ref TagComponent node = ref root.Get<TagComponent>();

            if (node.Name == name)
            {
                return root;
            }

            // Check children in relationship and recursively search them
            if (root.HasRelationship<ParentOf>())
            {
                ref var relationship = ref root.GetRelationships<ParentOf>();

                var enumerator = relationship.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<Entity, ParentOf> entityPair = enumerator.Current;

                    var child = FindChildEntity(entityPair.Key, name);

                    if (child != null)
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the name of every entity under root, depth first, to debug output; a null name
        /// prints as an empty line.
        /// </summary>
        private void PrintEntityTree(Entity root)
        {
            ref TagComponent node = ref root.Get<TagComponent>();

            System.Diagnostics.Debug.WriteLine(node.Name ?? "");

            // Check children in relationship and recursively search them
            if (root.HasRelationship<ParentOf>())
            {
                ref var relationship = ref root.GetRelationships<ParentOf>();

                var enumerator = relationship.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<Entity, ParentOf> entityPair = enumerator.Current;
                    PrintEntityTree(entityPair.Key);
                }
            }
        }
    }
}
