/*
 * Describes one flying candy: a randomly chosen CandyMesh with a start position and orientation
 * and constant linear and angular velocity, all set at spawn time. Position and rotation at any
 * later time are computed from the time since TimeBorn, so nothing is updated per frame, and
 * RespawnCandy reuses the instance with fresh random values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;

namespace LorneRel.Effects
{
    public class CandyMeshInstance
    {
        public CandyMesh CandyMesh;
        public Vector3 Rotation;
        public Vector3 Position;
        public Vector3 RotationVelocity;
        public Vector3 Velocity;

        public float TimeBorn;

        /// <summary>
        /// Static seed counter: each new instance takes the next value, so instances get different
        /// but repeatable random sequences.
        /// </summary>
        public static int rSeed;
        System.Random r;

        public Vector3 GetPosition(float effectTime) {
            float timeInstanced = effectTime - TimeBorn;
            return Position + Velocity* timeInstanced;
            
        }

        public Matrix GetMatrixPosition(float effectTime) {
            return Matrix.Translation(GetPosition(effectTime));
        }

        public Matrix GetMatrixRotation(float effectTime) {
            float timeInstanced = effectTime - TimeBorn;
            // Rotation X feeds yaw, Y feeds pitch and Z feeds roll.
            return Matrix.RotationYawPitchRoll(Rotation.X + RotationVelocity.X * timeInstanced,
                                                Rotation.Y + RotationVelocity.Y * timeInstanced,
                                                Rotation.Z + RotationVelocity.Z * timeInstanced);
        }

        public CandyMeshInstance(float timeBorn, List<CandyMesh> candyMeshes)
        {
        
            r = new Random(rSeed++);

            RespawnCandy(timeBorn, candyMeshes);
            
        }

        public void RespawnCandy(float time, List<CandyMesh> candyMeshes) {
            
            this.CandyMesh = candyMeshes[r.Next(candyMeshes.Count)];
            

            TimeBorn = time;
            // x falls in -90..90, y is fixed at -100 and z falls in -200..100; upward speed below
            // falls in 40..120 per unit of time.
            Position = new Vector3((float)((r.NextDouble() * 2 - 1) * 90), -100, (float)((r.NextDouble() * 2 - 1) * 150) - 50);
            Rotation = new Vector3((float)r.NextDouble() * 2 - 1, (float)r.NextDouble() * 2 - 1, (float)r.NextDouble() * 2 - 1);
            RotationVelocity =new Vector3((float)r.NextDouble() * 2 - 1, (float)r.NextDouble() * 2 - 1, (float)r.NextDouble() * 2 - 1);
            Velocity = new Vector3(0, (float)r.NextDouble() * 80 + 40, 0);
        }
    }
}
