// Stand-in for the in-house engine's scene graph (DRARAVAN.Drawing): an entity showing a model; it draws the model's meshes, if any.
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public class ModelEntity : Entity
    {
        public ModelEntity(Model model)
        {
            Model = model;
        }

        public Model Model { get; private set; }

        public void EnableDefaultLighting()
        {
            foreach (BasicEffect effect in BasicEffects())
            {
                effect.EnableDefaultLighting();
            }
        }

        public void EnablePerPixelLighting()
        {
            foreach (BasicEffect effect in BasicEffects())
            {
                effect.PreferPerPixelLighting = true;
            }
        }

        /// <summary>
        /// Keeps only texels whose alpha passes the test, by giving the meshes an AlphaTestEffect.
        /// </summary>
        public void SetAlphaTest(int referenceAlpha, CompareFunction compare)
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    BasicEffect basic = part.Effect as BasicEffect;
                    if (basic != null)
                    {
                        AlphaTestEffect alphaTest = new AlphaTestEffect(basic.GraphicsDevice);
                        alphaTest.Texture = basic.Texture;
                        alphaTest.DiffuseColor = basic.DiffuseColor;
                        alphaTest.ReferenceAlpha = referenceAlpha;
                        alphaTest.AlphaFunction = compare;
                        part.Effect = alphaTest;
                    }
                }
            }
        }

        private System.Collections.Generic.IEnumerable<BasicEffect> BasicEffects()
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    if (effect is BasicEffect)
                    {
                        yield return (BasicEffect)effect;
                    }
                }
            }
        }

        public override void Draw(GraphicsDevice device, Camera camera, Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (Model != null && Model.Meshes.Count > 0)
            {
                Model.Draw(LocalToWorld, camera.View, camera.Projection);
            }
        }
    }
}
