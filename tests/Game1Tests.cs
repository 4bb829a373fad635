/*
 * Checks Game1's moving, turning and shutdown against one shared scripted run, reading the
 * positions and rotations that the fixture's Pad recorded after each update. Records fall into
 * phases of Pad.Length updates, each named by a Pad constant. Steps gives a phase's per-update
 * changes and End its last value. Tests only read these lists, so their order does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Miku.Tests {
    public class Game1Tests : IClassFixture<GameRun> {
        // Per update at full deflection.
        const float     Move = 0.1f;
        static float    Turn = MathHelper.ToRadians(0.4f);

        readonly Pad    pad;

        public Game1Tests(GameRun run) {
            pad = run.Pad;
        }

        // A phase's changes from one update to the next, smallest first.
        static List<float> Steps(List<Vector3> records, int phase, Func<Vector3, float> part) {
            // Each step subtracts the record just before it, so a phase's first step spans the
            // change from the previous phase; phase 0 would read index -1. Sorted by size, Last()
            // is the largest change and First() the smallest.
            return Enumerable.Range(phase * Pad.Length, Pad.Length)
                .Select(i => part(records[i]) - part(records[i - 1])).OrderBy(Math.Abs).ToList();
        }

        static float End(List<Vector3> records, int phase, Func<Vector3, float> part) {
            // Index (phase + 1) * Length - 1: for Right (1) that is record 99.
            return part(records[(phase + 1) * Pad.Length - 1]);
        }

        [Fact]
        public void Start_DrawsTheLoadedModelLitAndTurnedOnCornflowerBlue() {
            Assert.NotNull(pad.Model);
            Assert.Equal(Color.CornflowerBlue, pad.Corner);
            Assert.NotEqual(Color.CornflowerBlue, pad.Centre);
            Assert.NotEqual(Color.White, pad.Centre);
            Assert.Equal(new Vector3(0, MathHelper.ToRadians(-10), 0), pad.Rotations[0]);
            // Phase 0 only attaches the pad, so nothing has moved by its last record.
            Assert.Equal(Vector3.Zero, pad.Positions[Pad.Length - 1]);
        }

        [Fact]
        public void LeftStick_MovesAndStopsAtEachEdge() {
            List<Vector3>   at = pad.Positions;
            Assert.Equal(Move, Steps(at, Pad.Right, p => p.X).Last(), 4);
            Assert.Equal(2.0f, End(at, Pad.Right, p => p.X));
            Assert.Equal(-2.0f, End(at, Pad.Left, p => p.X));
            Assert.Equal(Move, Steps(at, Pad.Up, p => p.Y).Last(), 4);
            Assert.Equal(1.5f, End(at, Pad.Up, p => p.Y));
            Assert.Equal(-1.5f, End(at, Pad.Down, p => p.Y));
        }

        [Fact]
        public void Triggers_MoveInDepthWithoutLimit_LeftNearer() {
            List<Vector3>   at = pad.Positions;
            Assert.Equal(Move, Steps(at, Pad.Nearer, p => p.Z).Last(), 4);
            // Past the 2.0 that stops X, so depth has no such limit.
            Assert.True(End(at, Pad.Nearer, p => p.Z) > 2.0f);
            Assert.Equal(-Move, Steps(at, Pad.Away, p => p.Z).Last(), 4);
        }

        [Fact]
        public void RightStick_TurnsAboutY_AndAboutXInverted() {
            Assert.Equal(Turn, Steps(pad.Rotations, Pad.Yaw, r => r.Y).Last(), 5);
            Assert.Equal(-Turn, Steps(pad.Rotations, Pad.Pitch, r => r.X).Last(), 5);
        }

        [Fact]
        public void Unplugged_KeepsMovingAndTurningAtTheLastRates() {
            // First() is the smallest change, so every update after detaching still moves and
            // turns at the full rates.
            Assert.Equal(Move, Steps(pad.Positions, Pad.Unplugged, p => p.Z).First(), 4);
            Assert.Equal(Turn, Steps(pad.Rotations, Pad.Unplugged, r => r.Y).First(), 5);
        }

        [Fact]
        public void Back_EndsRun_AndUnloadsTheModel() {
            // Between 601 and 649 records: Back ended the run before the Pad's own Exit at 650.
            Assert.InRange(pad.Positions.Count, Pad.Back * Pad.Length + 1, (Pad.Back + 1) * Pad.Length - 1);
            Assert.True(pad.Model.Meshes[0].MeshParts[0].VertexBuffer.IsDisposed);
        }
    }
}
