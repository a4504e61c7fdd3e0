using System;

namespace ZenvoLia
{
    /// <summary>
    /// A character offset into a script.
    /// </summary>
    [Serializable]
    public struct ScriptPosition
    {
        public readonly int PositionInScript;

        public ScriptPosition(int positionInScript)
        {
            PositionInScript = positionInScript;
        }

        /// <summary>
        /// No position: differs from the start of a script, which is 0.
        /// </summary>
        public static ScriptPosition Empty { get { return new ScriptPosition(-1); } }

        public bool IsEmpty { get { return PositionInScript < 0; } }
    }
}
