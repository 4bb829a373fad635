using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Miku.Tests {
    /// <summary>
    /// The one run of Game1 that every test reads, on its own thread: a second game in one
    /// process crashes. The game is not disposed, so what its UnloadContent did stays to be seen.
    /// </summary>
    public class GameRun {
        public Pad      Pad;

        public GameRun() {
            Thread thread = new Thread(() => {
                Game1 game = new Game1();
                Pad = new Pad(game);
                game.Components.Add(Pad);
                game.Run();
            });
            thread.IsBackground = true;
            thread.Start();
            thread.Join(TimeSpan.FromMinutes(2));
        }
    }

    /// <summary>
    /// Plays SDL's virtual game controller through Script, a phase every Length updates, and
    /// records Game1's mikuPos and mikuRot after each update. The pad is changed in Draw, between
    /// frames, so that each change shows from the next update on.
    /// </summary>
    public class Pad : DrawableGameComponent {
        const string    Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr pad, int axis, short value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr pad, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int index);

        public const int    Length = 50;
        public const int    Right = 1, Left = 2, Up = 3, Down = 4, Nearer = 5, Away = 6,
                            Yaw = 7, Pitch = 8, Unplugged = 10, Back = 12;
        const int           Attach = -1, Detach = -2, PressBack = -3, Full = 32767, Rest = -32768;
        // Each phase's changes, as pairs of an axis and its value. Axes: left X, left Y (down),
        // right X, right Y (down), left trigger, right trigger; a trigger rests at Rest.
        static readonly int[][] Script = {
            new[] { Attach, 0 },
            new[] { 0, Full },
            new[] { 0, -Full },
            new[] { 0, 0, 1, -Full },
            new[] { 1, Full },
            new[] { 1, 0, 4, Full },
            new[] { 4, Rest, 5, Full },
            new[] { 5, Rest, 2, Full },
            new[] { 2, 0, 3, -Full },
            new[] { 3, 0, 4, Full, 2, Full },
            new[] { Detach, 0 },
            new[] { Attach, 0 },
            new[] { PressBack, 0 },
        };

        public List<Vector3>    Positions   = new List<Vector3>();
        public List<Vector3>    Rotations   = new List<Vector3>();
        public Model            Model;
        public Color            Corner, Centre;
        int                     played;
        int                     device;
        IntPtr                  joystick;

        public Pad(Game game) : base(game) { }

        T Field<T>(string name) {
            return (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        }

        public override void Update(GameTime gameTime) {
            Positions.Add(Field<Vector3>("mikuPos"));
            Rotations.Add(Field<Vector3>("mikuRot"));
            // Back has had a whole phase to end the run.
            if (Positions.Count == (Back + 1) * Length) {
                Game.Exit();
            }
        }

        public override void Draw(GameTime gameTime) {
            Model = Model ?? Field<Model>("myMiku");
            // The window can take some frames to grow to 800x600: the last still frame is read.
            if (Positions.Count < Length) {
                Corner  = Pixel(0, 0);
                Centre  = Pixel(400, 300);
            }
            for (; played < Script.Length && Positions.Count >= played * Length; played++) {
                int[]   changes = Script[played];
                for (int i = 0; i < changes.Length; i += 2) {
                    if (changes[i] == Attach) {
                        device = SDL_JoystickAttachVirtual(1, 6, 15, 0);
                        joystick = SDL_JoystickOpen(device);
                    } else if (changes[i] == Detach) {
                        SDL_JoystickDetachVirtual(device);
                    } else if (changes[i] == PressBack) {
                        SDL_JoystickSetVirtualButton(joystick, 4, 1);
                    } else {
                        SDL_JoystickSetVirtualAxis(joystick, changes[i], (short)changes[i + 1]);
                    }
                }
            }
        }

        Color Pixel(int x, int y) {
            Color[]     pixel = new Color[1];
            GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }
    }
}
