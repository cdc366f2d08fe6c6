/*
 * Base for settings classes that load and save their properties through the registry by
 * reflection. Read and Write walk the public properties of the runtime type and handle only those
 * carrying RegValueAttribute. Values live under the absolute key path given to the constructor,
 * and the attribute supplies the value name, default and kind.
 */
using System;
using Microsoft.Win32;
using System.Reflection; 

namespace Configuration
{
    public class RegistryKey
    {
        public RegistryKey(string keyName)
        {
            KeyName = keyName; 
        }

        public string KeyName { get; private set; }

        public void Read()
        {
            PropertyInfo[] objInfo = GetType().GetProperties(); 

            foreach (PropertyInfo oneProp in objInfo)
            {
                object[] objAtts = oneProp.GetCustomAttributes(typeof(RegValueAttribute), true);
                if (objAtts.Length > 0)
                {
                    RegValueAttribute oneAtt = objAtts[0] as RegValueAttribute;

                    // Registry.GetValue returns the supplied default when the value name is
                    // absent, and null when the key itself does not exist, which the next check
                    // covers.
                    object objValue = Registry.GetValue(KeyName, oneAtt.ValueName, oneAtt.DefaultValue);
                    if (objValue == null)
                        objValue = oneAtt.DefaultValue;

                    // Converts when the stored type differs from the property, e.g. a DWord int
                    // read into a long property; values already of the right type are assigned as
                    // they are.
                    if (objValue != null && !oneProp.PropertyType.IsInstanceOfType(objValue))
                        objValue = Convert.ChangeType(objValue, oneProp.PropertyType);

                    oneProp.SetValue(this, objValue); 
                }
            }
        }

        public void Write()
        {
            PropertyInfo[] objInfo = GetType().GetProperties();

            foreach (PropertyInfo oneProp in objInfo)
            {

                object[] objAtts = oneProp.GetCustomAttributes(typeof(RegValueAttribute), true);
                if (objAtts.Length > 0)
                {
                    RegValueAttribute oneAtt = objAtts[0] as RegValueAttribute;
                    // Writes the current property value with the kind named by the attribute;
                    // SetValue creates the key if it does not exist.
                    Registry.SetValue(KeyName, oneAtt.ValueName, oneProp.GetValue(this), oneAtt.ValueKind);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RegValueAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple is false, so Read and Write only ever look at the first match.
        /// </summary>
        public RegValueAttribute(string valueName, object defaultValue, RegistryValueKind valueKind)
        {
            ValueName = valueName;
            DefaultValue = defaultValue;
            ValueKind = valueKind; 
        }

        public string ValueName { get; private set; }

        public object DefaultValue { get; private set; }

        public RegistryValueKind ValueKind { get; private set; }
    }
}
