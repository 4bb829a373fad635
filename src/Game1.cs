/*
 * Shows one loaded 3D model that the first gamepad moves and turns on a blue background. Each
 * Update reads the pad into the rate fields in updateInput, then updateObject adds those rates to
 * the position and rotation fields. Draw uses those fields to build a world matrix for every mesh
 * part in drawModel. The model is loaded through the class's own ContentManager and released when
 * content is unloaded. Pressing Back on the pad exits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Miku {
    public class Game1 : Game {

        GraphicsDeviceManager graphics;
        ContentManager content;

        Model           myMiku;         // 表示モデル
        /// <summary>
        /// Angles are radians; the model starts turned -10 degrees around Y.
        /// </summary>
        Vector3         mikuRot     = new Vector3(0.0f, MathHelper.ToRadians(-10.0f), 0.0f);
        Vector3         mikuPos     = Vector3.Zero;
        /// <summary>
        /// Per-frame stick and trigger values, each in -1..1, scaled by movespeed when applied.
        /// </summary>
        Vector3         moverate    = Vector3.Zero;
        float           movespeed   = 0.1f;
        /// <summary>
        /// Half-extents for clamping X and Y of mikuPos; Z has no limit.
        /// </summary>
        Vector2         movelimit   = new Vector2(2.0f, 1.5f);

        Vector2         rotaterate  = Vector2.Zero;
        float           rotatespeed = 0.4f;

        public Game1() {
            graphics = new GraphicsDeviceManager(this);
            // 800x600 is 4:3, the same as the fixed aspectRatio used in drawModel.
            graphics.PreferredBackBufferWidth   = 800;
            graphics.PreferredBackBufferHeight  = 600;
            content = new ContentManager(Services);
        }

        protected override void Initialize() {
            base.Initialize();
        }

        protected override void LoadContent() {
            // Loaded once before the first frame; a device reset keeps the model.
            myMiku = content.Load<Model>("mymodel");
        }

        protected override void UnloadContent() {
            content.Unload();
        }

        protected override void Update(GameTime gameTime) {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) {
                Exit();
            }

            // Input is read first so updateObject applies this frame's rates.
            updateInput();
            updateObject();

            base.Update(gameTime);
        }

        private void updateInput() {
            // 入力を更新
            GamePadState    gamepad = GamePad.GetState(PlayerIndex.One);
            // With no pad connected the rates keep their last values, so motion continues at them.
            if (gamepad.IsConnected)  {
                moverate.X          = gamepad.ThumbSticks.Left.X;
                moverate.Y          = gamepad.ThumbSticks.Left.Y;
                // Each trigger reads 0..1, so Z runs from -1 (right trigger fully pressed) to 1
                // (left trigger fully pressed).
                moverate.Z          = gamepad.Triggers.Left - gamepad.Triggers.Right;
                rotaterate.Y        = gamepad.ThumbSticks.Right.X;
                rotaterate.X        = -gamepad.ThumbSticks.Right.Y;
            } 
        }

        private void updateObject() {
            // 表示オブジェクトを更新
            mikuPos.X               += moverate.X * movespeed;
            if (mikuPos.X > movelimit.X) {
                mikuPos.X           = movelimit.X;
            } else if (mikuPos.X < -movelimit.X) {
                mikuPos.X           = -movelimit.X;
            }
            mikuPos.Y               += moverate.Y * movespeed;
            if (mikuPos.Y > movelimit.Y) {
                mikuPos.Y           = movelimit.Y;
            } else if (mikuPos.Y < -movelimit.Y) {
                mikuPos.Y           = -movelimit.Y;
            }
            mikuPos.Z               += moverate.Z * movespeed;

            // Full stick deflection turns 0.4 degrees per frame; the angles are not wrapped and
            // keep growing.
            mikuRot.X               += MathHelper.ToRadians(rotaterate.X * rotatespeed);
            mikuRot.Y               += MathHelper.ToRadians(rotaterate.Y * rotatespeed);
        }

        protected override void Draw(GameTime gameTime) {
            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);

            // 表示オブジェクトを描画
            drawModel(myMiku);

            base.Draw(gameTime);
        }

        // モデルを描画
        private void drawModel(Model m)
        {
            // One absolute transform per bone, indexed by each mesh's ParentBone.Index below.
            Matrix[]        transforms  = new Matrix[m.Bones.Count];
            float           aspectRatio = 4.0f / 3.0f;
            m.CopyAbsoluteBoneTransformsTo(transforms);
                
            Matrix          proj        = Matrix.CreatePerspectiveFieldOfView(
                                                MathHelper.ToRadians(45.0f),
                                                aspectRatio,
                                                1.0f,
                                                1000.0f
                                            );
            Matrix          view        = Matrix.CreateLookAt(
                                                new Vector3(0.0f, 0.0f, 35.0f),
                                                Vector3.Zero, 
                                                Vector3.Up
                                            );

            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    effect.View = view;
                    effect.Projection = proj;
                    // XNA multiplies row vectors left to right, so vertices are scaled by 0.01,
                    // rotated about X, Y then Z, placed by their bone, and then moved to mikuPos.
                    effect.World = Matrix.CreateScale(0.01f) *
                                Matrix.CreateRotationX(mikuRot.X) *
                                Matrix.CreateRotationY(mikuRot.Y) *
                                Matrix.CreateRotationZ(mikuRot.Z) *
                                transforms[mesh.ParentBone.Index] *
                                Matrix.CreateTranslation(mikuPos)
                                ;
                }
                mesh.Draw();
            }
        }
    }
}
