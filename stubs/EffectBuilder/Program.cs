// Stand-in for MonoGame's effect compiler (which needs Windows' shader compiler) and for the
// effects' shading, which is a renderer's work. It writes, for every effect the framework loads,
// an XNB holding an MGFX effect for OpenGL with the parameters and techniques the code sets and
// selects, and the plainest GLSL that puts the scene on screen: models in their tint, particles as
// camera-facing quads in their colour. Post-process passes carry no shaders, so SpriteBatch's own
// shaders copy the texture. Usage: EffectBuilder <output folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

static class Program
{
    // MonoGame's EffectParameterClass, EffectParameterType and VertexElementUsage values.
    const byte Scalar = 0, Vector = 1, Matrix = 2, ObjectClass = 3;
    const byte Bool = 1, Int32 = 2, Single = 3, Texture2D = 7, TextureCube = 9;
    const byte PositionUsage = 0, ColorUsage = 1, TextureCoordinateUsage = 2, NormalUsage = 3, BlendWeightUsage = 7;
    const int MaxSkinBones = 72;

    record Param(string Name, byte Class, byte Type, byte Rows = 1, byte Columns = 1, int Elements = 0);
    record Shader(bool IsVertex, string Glsl, bool UsesBuffer, params (string Name, byte Usage, int Index)[] Attributes);
    record Technique(string Name, int VertexShader, int PixelShader, bool DrawsBothSides = false);

    static Param Float(string name, int elements = 0) => new Param(name, Scalar, Single, Elements: elements);
    static Param Vec(string name, byte columns, int elements = 0) => new Param(name, Vector, Single, 1, columns, elements);
    static Param Mat(string name, int elements = 0) => new Param(name, Matrix, Single, 4, 4, elements);
    static Param Tex(string name) => new Param(name, ObjectClass, Texture2D, 0, 0);
    static Param Cube(string name) => new Param(name, ObjectClass, TextureCube, 0, 0);

    const string PosFixup = @"
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}";

    /// <summary>
    /// Row vector times the matrix whose four columns start at cb[m], as SetValue stores a Matrix.
    /// </summary>
    static string VertexHead(int vectors) => $@"uniform vec4 cb[{vectors}];
uniform vec4 posFixup;
varying vec4 vColor;
attribute vec4 vs_v0;
vec4 mul(vec4 v, int m) {{ return vec4(dot(v, cb[m]), dot(v, cb[m + 1]), dot(v, cb[m + 2]), dot(v, cb[m + 3])); }}
";

    static readonly (string, byte, int) Position0 = ("vs_v0", PositionUsage, 0);

    /// <summary>
    /// Through cb[0..3] (the mesh's world), then the instance's world in BlendWeight 0-3 when
    /// instanced, then cb[4..7] (view-projection); the colour is cb[8] or the instance tint.
    /// </summary>
    static Shader ModelVertexShader(bool instanced, string colour) => new Shader(true, VertexHead(9) +
        (instanced ? "attribute vec4 w0; attribute vec4 w1; attribute vec4 w2; attribute vec4 w3; attribute vec4 w4;\n" : "") +
        "void main() {\n    vec4 p = mul(vs_v0, 0);\n" +
        (instanced ? "    p = p.x * w0 + p.y * w1 + p.z * w2 + p.w * w3;\n" : "") +
        "    gl_Position = mul(p, 4);\n    vColor = " + (instanced ? "w4" : colour) + ";" + PosFixup, true,
        instanced
            ? new[] { Position0, ("w0", BlendWeightUsage, 0), ("w1", BlendWeightUsage, 1), ("w2", BlendWeightUsage, 2), ("w3", BlendWeightUsage, 3), ("w4", BlendWeightUsage, 4) }
            : new[] { Position0 });

    static Shader PixelShader(string colour) => new Shader(false, "varying vec4 vColor;\nvoid main() { gl_FragColor = " + colour + "; }\n", false);

    static Technique[] ModelTechniques = { new("HardwareInstancing", 0, 2), new("NoInstancing", 1, 2), new("NoInstancingSkinned", 1, 2) };

    static void Main(string[] args)
    {
        string folder = args[0];
        Directory.CreateDirectory(folder);

        var materialAndLights = new List<Param> {
            Mat("gWorldXf"), Mat("gViewProjXf"), Vec("gTint", 4),
            Float("gViewNearDist"), Float("gViewFarDist"), Mat("gViewIXf"),
            Mat("gDirectional0ViewProjXfs", 4), new Param("gShadowCascadeCount", Scalar, Int32), Float("gShadowCascadeDepths", 4),
            Tex("gShadowTex0"), Tex("gShadowTex1"), Tex("gShadowTex2"), Tex("gShadowTex3"), Cube("gEnvironmentTex"),
            Vec("gAmbientColor", 4), Vec("gDirectional0Color", 4), Vec("gDirectional0Dir", 3), new Param("gShadowsEnabled", Scalar, Bool),
            Vec("gPoint0Color", 4), Vec("gPoint0Pos", 3), Float("gPoint0Range"),
            Vec("gPoint1Color", 4), Vec("gPoint1Pos", 3), Float("gPoint1Range"),
            Tex("gColorTex"), Tex("gNormalTex"), Float("gReflectivity"), Float("gSpecularAmount"), Float("gSpecularPower"),
            Mat("gSkinXfs", MaxSkinBones) };
        Write(folder, "Main", materialAndLights, new[] { 0, 1, 2 },
            new[] { ModelVertexShader(true, null), ModelVertexShader(false, "cb[8]"), PixelShader("vColor") }, ModelTechniques);

        Write(folder, "Shadow", new List<Param> { Mat("gWorldXf"), Mat("gLightViewProjXf"), Tex("gColorTex"), Mat("gSkinXfs", MaxSkinBones) }, new[] { 0, 1 },
            new[] { ModelVertexShader(true, null), ModelVertexShader(false, "vec4(1.0)"), PixelShader("vec4(gl_FragCoord.z)") }, ModelTechniques);

        Write(folder, "SkyCube", new List<Param> { Mat("gViewProjXf"), Vec("gTint", 4), Cube("gCubeTex") }, new[] { 0, 1 },
            new[] { new Shader(true, VertexHead(5) + "void main() {\n    gl_Position = mul(vs_v0, 0);\n    vColor = cb[4];" + PosFixup, true, Position0), PixelShader("vColor") },
            new[] { new Technique("SkyCube", 0, 1, DrawsBothSides: true) });

        Write(folder, "ParticleEffect", new List<Param> {
                Mat("gViewProjXf"), Vec("gProjectionScale", 2), Float("gCurrentTime"), Float("gDuration"), Float("gDurationRandomness"),
                Vec("gGravity", 3), Vec("gStartSize", 2), Vec("gEndSize", 2), Vec("gMinColor", 4), Vec("gMaxColor", 4), Tex("gTexture") },
            new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            new[] { new Shader(true, VertexHead(13) + @"attribute vec4 corner; attribute vec4 velocity; attribute vec4 random; attribute vec4 time;
void main() {
    float age = cb[5].x - time.x;
    float normalizedAge = clamp(age * (1.0 + random.x * cb[7].x) / cb[6].x, 0.0, 1.0);
    vec3 p = vs_v0.xyz + velocity.xyz * age + 0.5 * cb[8].xyz * age * age;
    gl_Position = mul(vec4(p, 1.0), 0);
    float size = mix(mix(cb[9].x, cb[9].y, random.y), mix(cb[10].x, cb[10].y, random.z), normalizedAge);
    gl_Position.xy += corner.xy * size * cb[4].xy;
    vColor = mix(cb[11], cb[12], random.w);" + PosFixup, true,
                ("corner", PositionUsage, 0), ("vs_v0", PositionUsage, 1), ("velocity", NormalUsage, 0), ("random", ColorUsage, 0), ("time", TextureCoordinateUsage, 0)),
                PixelShader("vColor") },
            new[] { new Technique("Particles", 0, 1) });

        // Post-processes: parameters and a pass with no shaders of its own.
        var none = new Technique[] { new("Post", -1, -1) };
        Write(folder, "Downscale4Post", new List<Param> { Vec("gSourceDimensions", 2) }, null, null, none);
        Write(folder, "GetLuminancePost", new List<Param>(), null, null, none);
        Write(folder, "ToneMapPost", new List<Param> { Tex("gCurrentLuminanceTex"), Float("gMiddleGrey"), Float("gMaxLuminance"), Tex("gBloomTex") }, null, null,
            new Technique[] { new("ToneMap", -1, -1), new("ToneMapWithBloom", -1, -1) });
        Write(folder, "AdaptLuminancePost", new List<Param> { Float("gFrameElapsedSeconds"), Tex("gCurrentLumTex"), Tex("gLastLumTex") }, null, null, none);
        Write(folder, "BloomThresholdPost", new List<Param> { Float("gBloomThreshold") }, null, null, none);
        Write(folder, "CopyPostProcess", new List<Param>(), null, null, none);
        Write(folder, "GaussianBlurPostProcess", new List<Param> { Vec("gSampleOffsets", 2, 6), Float("gSampleWeights", 6) }, null, null, none);
        Write(folder, "TestPostProcess", new List<Param>(), null, null, none);
    }

    /// <summary>
    /// One effect: the parameters listed in cbParams share the vertex shaders' constant buffer
    /// "cb", packed as SetValue lays them out, a vec4 per row.
    /// </summary>
    static void Write(string folder, string name, List<Param> parameters, int[] cbParams, Shader[] shaders, Technique[] techniques)
    {
        var effect = new MemoryStream();
        var w = new BinaryWriter(effect);
        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        w.Write((byte)10);
        w.Write((byte)0); // OpenGL
        w.Write(Key(name));

        cbParams ??= new int[0];
        w.Write(cbParams.Length > 0 ? 1 : 0);
        if (cbParams.Length > 0)
        {
            int offset = 0;
            var offsets = new List<int>();
            foreach (int index in cbParams)
            {
                offsets.Add(offset);
                offset += 16 * (parameters[index].Class == Matrix ? 4 : 1);
            }
            w.Write("cb");
            w.Write((short)offset);
            w.Write(cbParams.Length);
            for (int i = 0; i < cbParams.Length; i++)
            {
                w.Write(cbParams[i]);
                w.Write((ushort)offsets[i]);
            }
        }

        shaders ??= new Shader[0];
        w.Write(shaders.Length);
        foreach (Shader shader in shaders)
        {
            w.Write(shader.IsVertex);
            byte[] glsl = Encoding.ASCII.GetBytes(shader.Glsl);
            w.Write(glsl.Length);
            w.Write(glsl);
            w.Write((byte)0); // samplers
            w.Write((byte)(shader.UsesBuffer ? 1 : 0));
            if (shader.UsesBuffer) w.Write((byte)0);
            w.Write((byte)shader.Attributes.Length);
            foreach (var attribute in shader.Attributes)
            {
                w.Write(attribute.Name);
                w.Write(attribute.Usage);
                w.Write((byte)attribute.Index);
                w.Write((short)0);
            }
        }

        w.Write(parameters.Count);
        foreach (Param parameter in parameters) WriteParameter(w, parameter);

        w.Write(techniques.Length);
        foreach (Technique technique in techniques)
        {
            w.Write(technique.Name);
            w.Write(0); // annotations
            w.Write(1); // one pass
            w.Write("P0");
            w.Write(0);
            w.Write(technique.VertexShader);
            w.Write(technique.PixelShader);
            w.Write(false); // blend and depth-stencil states are left as set
            w.Write(false);
            // The sky cube is seen from inside, so it culls nothing; other passes leave culling as set.
            w.Write(technique.DrawsBothSides);
            if (technique.DrawsBothSides)
            {
                w.Write((byte)0); // CullMode.None
                w.Write(0f);
                w.Write((byte)0); // FillMode.Solid
                w.Write(true);
                w.Write(false);
                w.Write(0f);
            }
        }
        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        w.Flush();

        // XNB for DesktopGL, uncompressed, read by MonoGame's EffectReader.
        var xnb = new MemoryStream();
        var x = new BinaryWriter(xnb);
        x.Write(Encoding.ASCII.GetBytes("XNBd"));
        x.Write((byte)5);
        x.Write((byte)0);
        x.Write(0); // size, patched below
        x.Write((byte)1);
        x.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
        x.Write(0);
        x.Write((byte)0); // shared resources
        x.Write((byte)1); // the object's reader
        x.Write((int)effect.Length);
        x.Write(effect.ToArray());
        x.Seek(6, SeekOrigin.Begin);
        x.Write((int)xnb.Length);
        File.WriteAllBytes(Path.Combine(folder, name + ".xnb"), xnb.ToArray());
    }

    static void WriteParameter(BinaryWriter w, Param p)
    {
        w.Write(p.Class);
        w.Write(p.Type);
        w.Write(p.Name);
        w.Write(""); // semantic
        w.Write(0); // annotations
        w.Write(p.Rows);
        w.Write(p.Columns);
        w.Write(p.Elements);
        for (int i = 0; i < p.Elements; i++) WriteParameter(w, p with { Name = "", Elements = 0 });
        w.Write(0); // struct members
        if (p.Elements == 0 && p.Type <= Single)
        {
            for (int i = 0; i < p.Rows * p.Columns; i++) w.Write(0f);
        }
    }

    /// <summary>
    /// Effects are cached per device by this key, so each name gets its own (FNV-1a).
    /// </summary>
    static int Key(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}
