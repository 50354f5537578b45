/*
 * Wraps a loaded mesh with one engine Material per subset, copying each subset's diffuse color and
 * setting white specular, gloss 5 and no displacement; Draw sets up each material and draws its
 * subset in pass 0 of the given effect.
 */
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Scene;
using Material = LorneRel.Scene.Material;

namespace LorneRel.Effects
{
    public class CandyMesh
    {
        public ExtendedMaterial[] Materials;
        public Mesh Mesh;
        public string Name;

        private Material[] materials;

        public CandyMesh(Mesh mesh, string name, Effect effect)
        {
            Name = name;
            this.Mesh = mesh;
            Materials = Mesh.GetMaterials();
            materials = new Material[Materials.Length];
            for (int i = 0; i < Materials.Length; i++)
            {
                materials[i] = new Material(0, effect);
                materials[i].Diffuse = Materials[i].MaterialD3D.Diffuse;
                materials[i].Specular = new Color4(1, 1, 1, 1);
                materials[i].Gloss = 5;

                materials[i].DisplacementAmount = 0;
            }
        }

        public void Draw(Effect effect) {

            // Materials from the mesh and the engine copies in materials share indices, so subset
            // i always uses the material built from it.
            for (int i = 0; i < Materials.Length; i++)
            {


                materials[i].SetupMaterial();

                effect.Begin();
                effect.BeginPass(0);
                Mesh.DrawSubset(i);
                effect.EndPass();
                effect.End();

            }
        }

    }
}
