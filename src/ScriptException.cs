/*
 * Wraps a .NET exception as a script object so scripts can read its message, and carries the
 * wrapped exception through binary serialization as a single value.
 */
using System;
using System.Runtime.Serialization;

namespace ZenvoLia
{
  [Serializable]
  [ScriptObjectClass("Exception", "A script exception.")]
  public class ScriptException : ScriptObject, ISerializable
  {

    private Exception _actualException;

    public ScriptException(Exception ex)
    { 
      _actualException = ex;
    }

    
    public Exception Exception { get { return _actualException; } }

    [ScriptObjectConstructor("Exception", "An exception indicates that a problem occurred.")]
    public ScriptException(ScriptString message)
    {
      // The script string is cast to a plain string to become the message of a fresh exception.
      _actualException = new Exception((string)message);
    }


    [ScriptObjectProperty("Message", "The exception message.")]
    public ScriptString Message { get { return new ScriptString(_actualException.Message); } }


    #region Serializability

    protected ScriptException(SerializationInfo info, StreamingContext context)
    {
      if (info == null)
        throw new ArgumentNullException("info");

      // Reads back the value that GetObjectData stores under "e", so the two keys must stay
      // identical.
      _actualException = (Exception)info.GetValue("e", typeof(Exception));
    }


    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("e", _actualException, typeof(Exception));
    }


    #endregion

  }
}
