// A stand-in for Effect, BasicEffect and their parameters, techniques and passes of XNA
// Framework 3.1: parameters keep the values set, passes draw nothing.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A shader with named parameters and one technique of one pass.
    /// </summary>
    public class Effect
    {
        internal Effect(IEnumerable<string> parameterNames)
        {
            Parameters = new EffectParameterCollection(parameterNames);
            CurrentTechnique = new EffectTechnique();
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    /// <summary>
    /// One named effect parameter; it keeps the last value set.
    /// </summary>
    public class EffectParameter
    {
        private object value;

        public void SetValue(Matrix value)
        {
            this.value = value;
        }

        public void SetValue(Texture value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// The parameters of an effect, by name; an unknown name gives null.
    /// </summary>
    public class EffectParameterCollection
    {
        private Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                parameters[name] = new EffectParameter();
            }
        }

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter p;
                return parameters.TryGetValue(name, out p) ? p : null;
            }
        }
    }

    /// <summary>
    /// A technique of one pass.
    /// </summary>
    public class EffectTechnique
    {
        internal EffectTechnique()
        {
            Passes = new EffectPassCollection();
        }

        public EffectPassCollection Passes { get; private set; }
    }

    /// <summary>
    /// The passes of a technique.
    /// </summary>
    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        private List<EffectPass> passes = new List<EffectPass> { new EffectPass() };

        public EffectPass this[int index] { get { return passes[index]; } }

        public IEnumerator<EffectPass> GetEnumerator() { return passes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return passes.GetEnumerator(); }
    }

    /// <summary>
    /// One pass of a technique.
    /// </summary>
    public class EffectPass
    {
        internal EffectPass()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    /// <summary>
    /// Shares parameters between effects; only passed as null here.
    /// </summary>
    public class EffectPool
    {
    }

    /// <summary>
    /// The built-in effect with world, view and projection matrices.
    /// </summary>
    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(new string[0])
        {
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool LightingEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
    }
}
