using System;
    
namespace ZenvoLia
{
    /// <summary>
    /// Use the ScriptArrayMarshalByReference or ScriptArrayMarshalByValue class. The ScriptArrayMarshalByReference class is the same as the obsolete ScriptArray class.
    /// Use the ScriptArrayMarshalByValue for immutable arrays or arrays which do not need to send a set index value back to the driver. For example a read only list of zone names. This gives the best performance (10 times faster tan  ScriptArrayMarshalByReference) but index value changes are not detected by the source driver.
    /// Use the ScriptArrayMarshalByReference class for arrays which use write callbacks or subclass arrays which update the driver when an index value is set. For example use this for a writable array returned from a driver's ZoneVolume property.  When an index value is set the driver will be notified of the change so that the actual volume of the associated device can be updated. 
    /// </summary>
    [Obsolete("Use the ScriptArrayMarshalByReference or ScriptArrayMarshalByValue class. The ScriptArrayMarshalByReference class is the same as the obsolete ScriptArray class.\r\nUse the ScriptArrayMarshalByValue for immutable arrays or arrays which do not need to send a set index value back to the driver. For example a read only list of zone names. This gives the best performance (10 times faster tan ScriptArrayMarshalByReference) but index value changes are not detected by the source driver.\r\nUse the ScriptArrayMarshalByReference class for arrays which use write callbacks or subclass arrays which update the driver when an index value is set. For example use this for a writable array returned from a driver's ZoneVolume property. When an index value is set the driver will be notified of the change so that the actual volume of the associated device can be updated.", true)]
    public class ScriptArray : ScriptArrayMarshalByValue
    {
        /// <summary>
        /// The true argument of Obsolete turns any source reference to this type into a compile
        /// error. It derives from ScriptArrayMarshalByValue and adds nothing, so a new instance is
        /// an empty, readable and writable array that allows setting indexes beyond its current
        /// bounds.
        /// </summary>
        public ScriptArray() : base()
        {
        }
    }

}
