// Stand-in for Unity's drawing statics (Gizmos, Graphics, GL) and UnityEngine.Rendering's CommandBuffer: nothing is drawn; Blit copies pixels between textures, render targets are tracked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class Graphics
    {
        // Copies source into dest (the material's shader is not run); a null dest is the screen.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest != null)
            {
                dest.CopyFrom(source);
            }
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => Blit(source, dest);

        public static void Blit(Texture source, Material mat, int pass = -1)
        {
        }

        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;

        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer) => buffer.Execute();
    }

    public static class GL
    {
        // Projection matrices are kept in OpenGL convention here, which is what the GPU takes.
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;

        /// <summary>
        /// Does nothing in this stub, while Unity clears the active render target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        None = 0,
        CameraTarget = 2,
        CurrentActive = 1,
    }

    public struct RenderTargetIdentifier
    {
        internal readonly RenderTexture _texture;
        internal readonly BuiltinRenderTextureType _type;

        public RenderTargetIdentifier(RenderTexture rt)
        {
            _texture = rt;
            _type = BuiltinRenderTextureType.None;
        }

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            _texture = null;
            _type = type;
        }

        public static implicit operator RenderTargetIdentifier(RenderTexture rt) => new RenderTargetIdentifier(rt);
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
    }

    // Records commands and carries them out on Graphics.ExecuteCommandBuffer (or a camera); drawing commands draw nothing.
    public class CommandBuffer : IDisposable
    {
        private readonly List<Action> _commands = new List<Action>();

        public string name { get; set; }

        public void Clear() => _commands.Clear();

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
            _commands.Add(() =>
            {
                if (rt._type == BuiltinRenderTextureType.None || rt._type == BuiltinRenderTextureType.CameraTarget)
                {
                    RenderTexture.active = rt._texture;
                }
            });
        }

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
        }

        /// <summary>
        /// An identifier built from a built-in type such as CameraTarget carries no texture, so
        /// this copies nothing, while Unity would blit to that target.
        /// </summary>
        public void Blit(Texture source, RenderTargetIdentifier dest) => _commands.Add(() => Graphics.Blit(source, dest._texture));

        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) => _commands.Add(() => Graphics.Blit(source, dest._texture, mat));

        internal void Execute()
        {
            foreach (Action command in _commands.ToArray())
            {
                command();
            }
        }

        public void Release() => _commands.Clear();

        public void Dispose() => Release();
    }
}
