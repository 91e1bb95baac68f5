/*
 * Renders each frame in a fixed order. It sorts the model components and advances skinned
 * animation, then sets camera and lighting constants on the main effect and fills the shadow
 * cascades. Next it draws the sky cube, models, physics debug output and particles into a
 * multisampled HDR scene target, which HdrManager post-processes. 2D sprites and text are drawn
 * after that, and frames can be saved to disk as numbered JPEG files. Every GPU object comes from
 * InitializeOrResetGpuResources, which the constructor calls and which rebuilds them when called
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BEPUphysics.Constraints;
using System.Drawing.Imaging;
using System.IO;

namespace TalneTix.GameFramework
{
    public class RenderManager
    {

        /// <summary>
        /// The flags are set before InitializeOrResetGpuResources because that method reads
        /// ShadowsDisabled; since it is false here, construction always builds the shadow cascades.
        /// The shadow manager must also exist before the call, because it receives the cascade
        /// splits.
        /// </summary>
        public RenderManager(GameObject rootObject)
        {
            m_RootObject = rootObject;
            m_Graphics = m_RootObject.Game.GraphicsDevice;

            m_ShadowManager = new ShadowManager(m_RootObject);
            m_Lighting = new LightingParameters();

            BackgroundColor = Color.LightSkyBlue;

            WireframeEnabled = false;

            DumpFramesToPng = false;

            ShadowsDisabled = false;

            Disable2d = false;

            DisplayShadowMap = false;

            m_SortManager = new ModelSortManager(m_RootObject);

            InitializeOrResetGpuResources();
        }

        #region API Methods

        /// <summary>
        /// Clears the back buffer, then draws 3D and 2D. When dumping, it sets the default render
        /// target, copies the post-processed image from m_DumpTarget there, and saves that image.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            m_Graphics.Clear(BackgroundColor);

            Draw3dComponents(gameTime);
            Draw2dComponents(gameTime);

            if (DumpFramesToPng)
            {
                m_Graphics.SetRenderTarget(null);
                m_CopyProcess.Apply(m_DumpTarget);

                if (m_ImageDumper == null)
                {
                    // Created lazily with the dump target's size; a reset of the GPU resources
                    // drops it, so it is made again with the new size.
                    m_ImageDumper = new BmpWriter(m_DumpTarget.Width, m_DumpTarget.Height);
                    m_ImageDumper.imageFormat = ImageFormat.Jpeg;
                }

                Directory.CreateDirectory(@"C:\Temp\RenderedFrames");
                // File names come from m_DumpedFrameCount padded to five digits, so frame 7 gives
                // 00007.jpg; past 99999 the name simply grows to six digits.
                string filename = @"C:\temp\RenderedFrames\" + m_DumpedFrameCount.ToString("00000") + ".jpg";
                m_ImageDumper.TextureToBmp(m_DumpTarget, filename);

                m_DumpedFrameCount++;
            }
        }

        /// <summary>
        /// Releases and rebuilds the size-dependent GPU objects. The targets take the back-buffer
        /// size at the time of the call, so they match a later size only after another call.
        /// </summary>
        public void InitializeOrResetGpuResources()
        {
            // The objects of an earlier call hold GPU memory, so they are released first.
            if (m_SceneTarget != null)
            {
                m_SpriteBatch.Dispose();
                m_WireframeState.Dispose();
                m_SceneTarget.Dispose();
                m_DumpTarget.Dispose();
            }
            m_ImageDumper = null;

            m_SpriteBatch = new SpriteBatch(m_Graphics);

            m_WireframeState = new RasterizerState();
            // Wireframe mode still culls counter-clockwise faces, so hidden faces stay hidden
            // there as well.
            m_WireframeState.CullMode = CullMode.CullCounterClockwiseFace;
            m_WireframeState.FillMode = FillMode.WireFrame;

            m_SkyCubeEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/SkyCube");
            m_ShadowEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/Shadow");
            m_MainEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/Main");

            // Four cascades split the view range at a tenth, a quarter, a half and the whole;
            // DrawShadowMap binds exactly four shadow textures to match.
            if (!ShadowsDisabled)
                m_ShadowManager.InitializeCascades(new float[]{1.0f/10.0f, 1.0f/4.0f, 1.0f/2.0f, 1.0f});

            // The scene target is HDR-blendable color with 24-bit depth and 4 multisamples at
            // back-buffer size; all 3D drawing lands here before post-processing.
            m_SceneTarget = new RenderTarget2D(m_Graphics, 
                m_Graphics.PresentationParameters.BackBufferWidth,
                m_Graphics.PresentationParameters.BackBufferHeight,
                false,
                SurfaceFormat.HdrBlendable,
                DepthFormat.Depth24,
                4, RenderTargetUsage.DiscardContents);

            // The dump target receives the post-processed result in 8-bit-per-channel color, with
            // no depth and no multisampling, so it can be copied to screen and saved.
            m_DumpTarget = new RenderTarget2D(m_Graphics,
                m_Graphics.PresentationParameters.BackBufferWidth,
                m_Graphics.PresentationParameters.BackBufferHeight,
                false,
                SurfaceFormat.Color,
                DepthFormat.None,
                0, RenderTargetUsage.DiscardContents);

            m_SkyCubeModel = m_RootObject.GetContentManager().Load<Model>("GameFrameworkContent/Models/SkyCube");

            m_HdrManager = new HdrManager(m_RootObject, m_SpriteBatch);
            // HdrManager is handed the new scene target, so it is created only after that target
            // exists.
            m_HdrManager.InitializeTargets(m_SceneTarget);

            m_CopyProcess = new CopyPostProcess(m_RootObject, m_SpriteBatch);

            // Per-instance layout: five Vector4 values at 16-byte steps, making 80 bytes per
            // instance, tagged as blend weights 0 to 4.
            InstanceVertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
                new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
                new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
                new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3),
                new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 4)
                );

            // Two reusable slots, one for mesh vertices and one for instance data, filled again
            // for each instanced draw.
            m_VertexBufferBindings = new VertexBufferBinding[2];

            // Forces a collection straight after the old GPU objects are dropped.
            GC.Collect();
        }

        /// <summary>
        /// Forwards to the current HdrManager. A reset creates a new one, so an earlier setting is
        /// not carried over and has to be applied again.
        /// </summary>
        public bool HdrEnabled
        {
            get
            {
                return m_HdrManager.Enabled;
            }
            set
            {
                m_HdrManager.Enabled = value;
            }
        }

        /// <summary>
        /// Recomputes the bounding box of the sorted models. DrawShadowMap fits the light frusta to
        /// this box, so it must run after Sort in each frame.
        /// </summary>
        public void UpdateSceneExtents()
        {
            m_SceneExtents = GeometryUtilities.GetExtents(m_SortManager);
        }

        /// <summary>
        /// The object whose CameraComponent drives the 3D view; if it is null or has no such
        /// component, all 3D drawing is skipped for the frame.
        /// </summary>
        public GameObject ActiveCamera;

        public VertexDeclaration InstanceVertexDeclaration;

        /// <summary>
        /// WireframeEnabled overrides a material's double-sided setting; DisplayShadowMap shows
        /// cascade 0 instead of the scene; DumpFramesToPng saves each frame in JPEG format.
        /// </summary>
        public bool WireframeEnabled;
        public bool ShadowsDisabled;
        public bool Disable2d;
        public bool DisplayShadowMap;
        public bool DumpFramesToPng;

        #endregion

        #region Private Methods (Drawing)

        /// <summary>
        /// Sprites and text are positioned in fractions of the viewport. Sprites are drawn first so
        /// text lies over them; Immediate mode draws in call order, and NonPremultiplied blending
        /// uses each color's alpha directly.
        /// </summary>
        private void Draw2dComponents(GameTime gameTime)
        {
            if (Disable2d)
                return;

            m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            var viewport = m_Graphics.Viewport;
            int width = viewport.Width;
            int height = m_Graphics.Viewport.Height;

            List<FrameworkComponent> sprites = m_RootObject.Game.Locator.GetComponents(typeof(SpriteComponent));
            for (int i = 0; i < sprites.Count; i++)
            {
                SpriteComponent sprite = (SpriteComponent)sprites[i];
                // Position is the sprite's center and Size its extent, both as fractions. With
                // width 800, X at 0.5 and Size.X at 0.25, the rectangle starts at (0.5 - 0.125) *
                // 800 = 300 and is 200 pixels wide.
                var rect = new Rectangle((int)((sprite.Position.X - sprite.Size.X / 2) * width),
                                         (int)((sprite.Position.Y - sprite.Size.Y / 2) * height),
                                         (int)(sprite.Size.X * width),
                                         (int)(sprite.Size.Y * height));

                Color color = new Color(1, 1, 1, sprite.Alpha);

                m_SpriteBatch.Draw(sprite.Texture, rect, color);
            }

            List<FrameworkComponent> texts = m_RootObject.Game.Locator.GetComponents(typeof(TextComponent));
            for (int i = 0; i < texts.Count; i++)
            {
                TextComponent text = (TextComponent)texts[i];
                // Text height is a fraction of the viewport height: Size 0.05 at 600 pixels gives
                // 30 pixels, and a font with LineSpacing 20 is then scaled by 1.5.
                float fontSize = text.Size * height;
                var scale = fontSize / text.Font.LineSpacing;
                var textSize = text.Font.MeasureString(text.TextBuilder);

                // The origin is in unscaled font units because DrawString scales it along with the
                // text. Right anchors the text at its right edge and Center at its middle.
                Vector2 origin;
                switch (text.HorizontalAlignment)
                {
                    case TextHorizontalAlignment.Right:
                        origin = new Vector2(textSize.X, 0);
                        break;
                    case TextHorizontalAlignment.Center:
                        origin = new Vector2(textSize.X / 2, 0);
                        break;
                    case TextHorizontalAlignment.Left:
                    default:
                        origin = Vector2.Zero;
                        break;
                }

                var pos = new Vector2(text.Position.X * width, text.Position.Y * height);
                // The shadow copy is drawn first so the main text covers it. It is black with the
                // text's alpha and offset by 40 times Size in pixels, which is 2 pixels for Size
                // 0.05.
                if (text.IsShadowed)
                {
                    var offset = new Vector2(40f, 40f) *  text.Size;
                    m_SpriteBatch.DrawString(text.Font, text.TextBuilder,
                        pos + offset,
                        new Color(0, 0, 0, text.Alpha),
                        0,
                        origin,
                        scale,
                        SpriteEffects.None,
                        0);
                }

                m_SpriteBatch.DrawString(text.Font, text.TextBuilder,
                    pos,
                    text.Color,
                    0,
                    origin,
                    scale,
                    SpriteEffects.None,
                    0);
            }

            m_SpriteBatch.End();
        }

        /// <summary>
        /// Sorting and skinned animation happen before the camera check, so animations advance even
        /// on frames without a camera. After that the steps run in order: camera constants, scene
        /// bounds, lighting, shadow passes (which leave the scene target bound), scene drawing, and
        /// HDR post-processing.
        /// </summary>
        private void Draw3dComponents(GameTime gameTime)
        {
            var instancedComponents = m_RootObject.Game.Locator.GetComponents(typeof(InstancedModelComponent));
            var normalComponents = m_RootObject.Game.Locator.GetComponents(typeof(ModelComponent));
            var skinnedComponents = m_RootObject.Game.Locator.GetComponents(typeof(SkinnedModelComponent));
            // Skinned components join the normal list so they share its sorting and drawing path;
            // DrawNormalModels chooses the skinned technique per component.
            for (int i = 0; i < skinnedComponents.Count; i++)
            {
                ((SkinnedModelComponent)skinnedComponents[i]).AdvanceAnimation(gameTime);
                normalComponents.Add(skinnedComponents[i]);
            }

            // Sort fills NormalModels and InstancedModelBuffers, which the draw methods read later
            // in this frame.
            m_SortManager.Sort(instancedComponents, normalComponents);

            CameraComponent camera = null;
            if (ActiveCamera != null)
                camera = ActiveCamera.Find<CameraComponent>();
            if (camera == null)
                return;

            float nearViewDist, farViewDist;
            // Near and far plane distances are recovered from the camera's view and projection
            // matrices and passed to the main effect.
            GeometryUtilities.GetCameraPlanes(camera.View, camera.Projection, out nearViewDist, out farViewDist);
            m_MainEffect.Parameters["gViewNearDist"].SetValue(nearViewDist);
            m_MainEffect.Parameters["gViewFarDist"].SetValue(farViewDist);


            m_MainEffect.Parameters["gViewIXf"].SetValue(camera.ViewInverse);
            m_MainEffect.Parameters["gViewProjXf"].SetValue(camera.View * camera.Projection);

            // Bounds and lights are refreshed before the shadow pass because that pass needs both.
            UpdateSceneExtents();
            m_Lighting.Update(m_RootObject.Game.Locator);
            SetLightingParameters();

            DrawShadowMap(camera);

            // Debug view: shows shadow cascade 0 full-screen and skips scene drawing and
            // post-processing for this frame; the 2D drawing in Draw still follows.
            if (DisplayShadowMap)
            {
                m_Graphics.SetRenderTarget(null);
                m_Graphics.Clear(Color.Black);
                m_CopyProcess.Apply(m_ShadowManager.ShadowTargets[0]);
                return;
            }

            // Clears the scene target, which DrawShadowMap left bound.
            m_Graphics.Clear(BackgroundColor);
            // The sky goes first with depth disabled, so every model drawn afterwards covers it.
            DrawSkyCube(camera);
            DrawModels(m_MainEffect);
            if (m_RootObject.Game.PhysicsManager.DrawerEnabled)
                m_RootObject.Game.PhysicsManager.Drawer.Draw(camera.View, camera.Projection);
            DrawParticleSystems(camera, gameTime);

            // When dumping, the post-processed image goes to m_DumpTarget so Draw can copy and
            // save it; otherwise null is passed as the destination.
            if (DumpFramesToPng)
                m_HdrManager.ApplyPost(m_SceneTarget, m_DumpTarget, (float)gameTime.ElapsedGameTime.TotalSeconds);
            else
                m_HdrManager.ApplyPost(m_SceneTarget, null, (float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Draws each sorted instance buffer with one instanced call per mesh part and pass. Bone
        /// transforms and materials are reset only when they differ from the previous buffer's. Any
        /// effect passed in, including the shadow effect, needs a HardwareInstancing technique.
        /// </summary>
        private void DrawInstancedModels(Effect effect)
        {
            // The matrix array comes from a pool. Array.Resize may swap in a larger array, and
            // that larger array is the one returned to the pool at the end.
            var boneTransforms = Resources.MatrixArrays.Take();
            effect.CurrentTechnique = effect.Techniques["HardwareInstancing"];
            Model lastModel = null;
            Material lastMaterial = null;

            for (int i = 0; i < m_SortManager.InstancedModelBuffers.Count; i++)
            {
                var instanced = m_SortManager.InstancedModelBuffers[i];
                if (instanced.Model != lastModel)
                {
                    if (boneTransforms.Length < instanced.Model.Bones.Count)
                        Array.Resize<Matrix>(ref boneTransforms, instanced.Model.Bones.Count);
                    instanced.Model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                    lastModel = instanced.Model;
                }
                if (instanced.Material != lastMaterial)
                {
                    SetMaterialParameters(effect, instanced.Material);
                    lastMaterial = instanced.Material;
                }
                foreach (var mesh in instanced.Model.Meshes)
                {
                    // The world transform here is only the mesh's bone transform; per-instance
                    // data comes from the buffer bound in slot 1.
                    effect.Parameters["gWorldXf"].SetValue(boneTransforms[mesh.ParentBone.Index]);

                    DynamicVertexBuffer vertexBuffer = instanced.GetVertexBuffer();
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        // Slot 0 steps once per vertex (frequency 0), and slot 1 steps once per
                        // instance (frequency 1).
                        m_VertexBufferBindings[0] = new VertexBufferBinding(meshPart.VertexBuffer, meshPart.VertexOffset, 0);
                        m_VertexBufferBindings[1] = new VertexBufferBinding(vertexBuffer, 0, 1);
                        m_Graphics.SetVertexBuffers(m_VertexBufferBindings);
                        m_Graphics.Indices = meshPart.IndexBuffer;

                        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            // Draws instanced.Count copies of the part in a single call.
                            m_Graphics.DrawInstancedPrimitives(PrimitiveType.TriangleList,
                                0,
                                0,
                                meshPart.NumVertices,
                                meshPart.StartIndex,
                                meshPart.PrimitiveCount,
                                instanced.Count);
                        }
                    }
                }
            }
            Resources.MatrixArrays.GiveBack(boneTransforms);
        }

        /// <summary>
        /// Restores depth testing and opaque blending, which DrawSkyCube turns off, then draws
        /// normal models before instanced ones. The shadow passes call this too, with the shadow
        /// effect.
        /// </summary>
        private void DrawModels(Effect effect)
        {
            m_Graphics.DepthStencilState = DepthStencilState.Default;
            m_Graphics.BlendState = BlendState.Opaque;

            DrawNormalModels(effect);
            DrawInstancedModels(effect);
        }

        /// <summary>
        /// Each entry of NormalModels is a group of components sharing the first component's model
        /// and material. Meshes form the outer loop and components the inner one, so each mesh is
        /// drawn for every component before moving to the next mesh.
        /// </summary>
        private void DrawNormalModels(Effect effect)
        {
            var boneTransforms = Resources.MatrixArrays.Take();
            Model lastModel = null;
            Material lastMaterial = null;

            for (int i = 0; i < m_SortManager.NormalModels.Count; i++)
            {
                var componentList = m_SortManager.NormalModels[i];
                Model model = componentList[0].Model;
                Material material = componentList[0].Material;

                // Bone transforms are recomputed only when the model differs from the previous
                // group's model.
                if (model != lastModel)
                {
                    if (boneTransforms.Length < model.Bones.Count)
                        Array.Resize<Matrix>(ref boneTransforms, model.Bones.Count);
                    model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                    lastModel = model;
                }
                if (material != lastMaterial)
                {
                    SetMaterialParameters(effect, material);
                    lastMaterial = material;
                }

                foreach (var mesh in model.Meshes)
                {
                    for (int j = 0; j < componentList.Count; j++)
                    {
                        var component = componentList[j];
                        if (component.MeshFilter != null &&
                            component.MeshFilter.Length > 0)
                        {
                            bool containsMeshName = 
                                component.MeshFilter.Contains(mesh.Name);
                            // With a non-empty filter, HideSelected skips listed meshes and
                            // DrawSelected skips unlisted ones.
                            if (containsMeshName && component.MeshFilterMode == MeshFilterMode.HideSelected ||
                               !containsMeshName && component.MeshFilterMode == MeshFilterMode.DrawSelected)
                                continue;
                        }

                        Matrix xform;
                        component.Owner.GetTransform(out xform);
                        // The world transform is the mesh's bone transform followed by the owner's
                        // transform, in XNA's row-vector order.
                        effect.Parameters["gWorldXf"].SetValue(boneTransforms[mesh.ParentBone.Index] * xform);

                        // The technique is chosen per component, so every effect passed in, the
                        // shadow effect included, needs NoInstancing and NoInstancingSkinned
                        // techniques.
                        var skinnedComponent = componentList[j] as SkinnedModelComponent;
                        if (skinnedComponent != null)
                        {
                            effect.CurrentTechnique = effect.Techniques["NoInstancingSkinned"];
                            effect.Parameters["gSkinXfs"].SetValue(skinnedComponent.GetSkinTransforms());
                        }
                        else
                        {
                            effect.CurrentTechnique = effect.Techniques["NoInstancing"];
                        }

                        // Per-mesh override, keyed by the mesh's parent bone name, replaces the
                        // group material for this component's mesh only.
                        Material meshMaterial;
                        if (!component.MeshMaterials.TryGetValue(mesh.ParentBone.Name, out meshMaterial))
                            meshMaterial = material;
                        // lastMaterial is shared with the group check above, so switching between
                        // an override and the group material reapplies parameters only when they
                        // actually differ.
                        if (meshMaterial != lastMaterial)
                        {
                            SetMaterialParameters(effect, meshMaterial);
                            lastMaterial = meshMaterial;
                        }

                        foreach (var meshPart in mesh.MeshParts)
                        {
                            m_Graphics.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                            m_Graphics.Indices = meshPart.IndexBuffer;

                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                m_Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                    0,
                                    0,
                                    meshPart.NumVertices,
                                    meshPart.StartIndex,
                                    meshPart.PrimitiveCount);
                            }
                        }
                    }
                }
            }
            Resources.MatrixArrays.GiveBack(boneTransforms);
        }

        /// <summary>
        /// Resets culling that SetMaterialParameters may have changed, then gives each particle
        /// system the camera matrices before it draws itself.
        /// </summary>
        private void DrawParticleSystems(CameraComponent camera, GameTime gameTime)
        {
            m_Graphics.RasterizerState = RasterizerState.CullCounterClockwise;
            List<FrameworkComponent> particleSystemComponents = m_RootObject.Game.Locator.GetComponents(typeof(ParticleRenderingComponent));
            for (int i = 0; i < particleSystemComponents.Count; i++)
            {
                ParticleRenderingComponent particleSystemComponent = (ParticleRenderingComponent)particleSystemComponents[i];
                particleSystemComponent.ParticleSystem.SetCamera(camera.View, camera.Projection);
                particleSystemComponent.ParticleSystem.Draw(gameTime);      
            }
        }

        /// <summary>
        /// Leaves m_SceneTarget bound on every path; Draw3dComponents relies on this when it clears
        /// and draws the scene.
        /// </summary>
        private void DrawShadowMap(CameraComponent camera)
        {
            if (m_Lighting.Directional == null ||
                !m_Lighting.Directional.ShadowsEnabled ||
                ShadowsDisabled)
            {
                m_Graphics.SetRenderTarget(m_SceneTarget);
                return;
            }

            m_Lighting.Directional.Direction.Normalize();
            // The light frusta are fitted to the box from UpdateSceneExtents along the normalized
            // light direction.
            m_ShadowManager.CalculateLightFrusta(m_Lighting.Directional.Direction, m_SceneExtents);

            m_MainEffect.Parameters["gDirectional0ViewProjXfs"].SetValue(m_ShadowManager.LightViewProjections);
            m_MainEffect.Parameters["gShadowCascadeCount"].SetValue(m_ShadowManager.CascadeCount);
            m_MainEffect.Parameters["gShadowCascadeDepths"].SetValue(m_ShadowManager.CascadeDepths);

            // Each cascade target is cleared to white, then the models are drawn into it through
            // DrawModels with the shadow effect and that cascade's light view-projection.
            for (int i = 0; i < m_ShadowManager.CascadeCount; i++)
            {
                m_Graphics.SetRenderTarget(m_ShadowManager.ShadowTargets[i]);
                m_Graphics.Clear(Color.White);
                m_ShadowEffect.Parameters["gLightViewProjXf"].SetValue(m_ShadowManager.GetViewProjection(i));
                DrawModels(m_ShadowEffect);
            }

            m_Graphics.SetRenderTarget(m_SceneTarget);
            // All four cascade textures are bound for the main pass, matching the four splits set
            // in InitializeOrResetGpuResources.
            m_MainEffect.Parameters["gShadowTex0"].SetValue(m_ShadowManager.ShadowTargets[0]);
            m_MainEffect.Parameters["gShadowTex1"].SetValue(m_ShadowManager.ShadowTargets[1]);
            m_MainEffect.Parameters["gShadowTex2"].SetValue(m_ShadowManager.ShadowTargets[2]);
            m_MainEffect.Parameters["gShadowTex3"].SetValue(m_ShadowManager.ShadowTargets[3]);
        }

        /// <summary>
        /// Only the first SkyCubeComponent is used; if there is none, the sky is skipped and
        /// gEnvironmentTex keeps its earlier value.
        /// </summary>
        private void DrawSkyCube(CameraComponent camera)
        {
            List<FrameworkComponent> skyCubeComponents = m_RootObject.Game.Locator.GetComponents(typeof(SkyCubeComponent));

            if (skyCubeComponents.Count < 1)
                return;

            SkyCubeComponent skyCube = (SkyCubeComponent)skyCubeComponents[0];

            m_MainEffect.Parameters["gEnvironmentTex"].SetValue(skyCube.CubeTexture);

            m_Graphics.BlendState = BlendState.Opaque;
            m_Graphics.DepthStencilState = DepthStencilState.None;

            // Zeroing the view translation keeps the cube centered on the camera, so only rotation
            // moves it; the cube's Orientation is applied before the view.
            var skyCubeViewMatrix = camera.View;
            skyCubeViewMatrix.Translation = Vector3.Zero;
            skyCubeViewMatrix = skyCube.Orientation * skyCubeViewMatrix;
            m_SkyCubeEffect.Parameters["gViewProjXf"].SetValue(skyCubeViewMatrix * camera.Projection);
            m_SkyCubeEffect.Parameters["gCubeTex"].SetValue(skyCube.CubeTexture);
            m_SkyCubeEffect.Parameters["gTint"].SetValue(skyCube.Tint);

            //assumes one mesh with one part
            var skyCubeMeshPart = m_SkyCubeModel.Meshes[0].MeshParts[0];
            m_Graphics.SetVertexBuffer(skyCubeMeshPart.VertexBuffer, skyCubeMeshPart.VertexOffset);
            m_Graphics.Indices = skyCubeMeshPart.IndexBuffer;

            m_SkyCubeEffect.CurrentTechnique.Passes[0].Apply();
            m_Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                0,
                0,
                skyCubeMeshPart.NumVertices,
                skyCubeMeshPart.StartIndex,
                skyCubeMeshPart.PrimitiveCount);
        }

        /// <summary>
        /// Every light color is reset to black and shadows are turned off each frame, so a light
        /// removed since the last frame keeps no old color. Only the first two point lights reach
        /// the effect; any others are ignored.
        /// </summary>
        private void SetLightingParameters()
        {
            m_MainEffect.Parameters["gAmbientColor"].SetValue(Color.Black.ToVector4());
            m_MainEffect.Parameters["gDirectional0Color"].SetValue(Color.Black.ToVector4());
            m_MainEffect.Parameters["gShadowsEnabled"].SetValue(false);
            m_MainEffect.Parameters["gPoint0Color"].SetValue(Color.Black.ToVector4());
            m_MainEffect.Parameters["gPoint1Color"].SetValue(Color.Black.ToVector4());

            if (m_Lighting.Ambient != null)
                m_MainEffect.Parameters["gAmbientColor"].SetValue(m_Lighting.Ambient.Color);

            if (m_Lighting.Directional != null)
            {
                m_MainEffect.Parameters["gDirectional0Color"].SetValue(m_Lighting.Directional.Color);
                m_MainEffect.Parameters["gDirectional0Dir"].SetValue(m_Lighting.Directional.Direction);
                m_MainEffect.Parameters["gShadowsEnabled"].SetValue(m_Lighting.Directional.ShadowsEnabled);
            }

            if (m_Lighting.Points.Count >= 1)
            {
                m_MainEffect.Parameters["gPoint0Color"].SetValue(m_Lighting.Points[0].Color);
                m_MainEffect.Parameters["gPoint0Pos"].SetValue(m_Lighting.Points[0].Position);
                m_MainEffect.Parameters["gPoint0Range"].SetValue(m_Lighting.Points[0].Radius);
            }

            if (m_Lighting.Points.Count >= 2)
            {
                m_MainEffect.Parameters["gPoint1Color"].SetValue(m_Lighting.Points[1].Color);
                m_MainEffect.Parameters["gPoint1Pos"].SetValue(m_Lighting.Points[1].Position);
                m_MainEffect.Parameters["gPoint1Range"].SetValue(m_Lighting.Points[1].Radius);
            }
        }

        /// <summary>
        /// Wireframe takes priority over double-sided. Otherwise double-sided materials draw both
        /// faces, and all others cull counter-clockwise faces. The shadow effect receives only the
        /// color texture.
        /// </summary>
        private void SetMaterialParameters(Effect effect, Material material) 
        {
            if (material.DoubleSided && !WireframeEnabled)
                m_Graphics.RasterizerState = RasterizerState.CullNone;
            else if (WireframeEnabled)
                m_Graphics.RasterizerState = m_WireframeState;
            else
                m_Graphics.RasterizerState = RasterizerState.CullCounterClockwise;

            effect.Parameters["gColorTex"].SetValue(material.ColorTexture);

            if (effect == m_ShadowEffect)
                return;

            effect.Parameters["gTint"].SetValue(material.Tint);
            effect.Parameters["gNormalTex"].SetValue(material.NormalTexture);
            effect.Parameters["gReflectivity"].SetValue(material.Reflectivity);
            effect.Parameters["gSpecularAmount"].SetValue(material.SpecularAmount);
            effect.Parameters["gSpecularPower"].SetValue(material.SpecularPower);
        }

        #endregion

        #region Private Fields

        private AvatarAnimation m_AvatarAnimation;
        private GraphicsDevice m_Graphics;
        private GameObject m_RootObject;
        private SpriteBatch m_SpriteBatch;
        private CopyPostProcess m_CopyProcess;

        private RenderTarget2D m_DumpTarget;
        /// <summary>
        /// Counts saved frames for the file names; InitializeOrResetGpuResources does not reset it.
        /// </summary>
        private int m_DumpedFrameCount;

        private Effect m_MainEffect;
        private RenderTarget2D m_SceneTarget;
        private HdrManager m_HdrManager;
        private LightingParameters m_Lighting;
        private BmpWriter m_ImageDumper;

        private Model m_SkyCubeModel;
        /// <summary>
        /// Holds the bounds from the last UpdateSceneExtents call, which are used to fit the shadow
        /// frusta.
        /// </summary>
        private BoundingBox m_SceneExtents;

        private Effect m_ShadowEffect;
        private ShadowManager m_ShadowManager;

        private Effect m_SkyCubeEffect;

        /// <summary>
        /// Holds the sorted model groups and instance buffers that the draw methods read each
        /// frame.
        /// </summary>
        private ModelSortManager m_SortManager;
        private VertexBufferBinding[] m_VertexBufferBindings;
        private RasterizerState m_WireframeState;

        /// <summary>
        /// Used to clear both the back buffer and the scene target.
        /// </summary>
        public Color BackgroundColor;

        #endregion
    }
}
