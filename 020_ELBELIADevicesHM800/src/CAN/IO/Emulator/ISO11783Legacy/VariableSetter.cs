using System;
using System.Security;
using System.Xml.Serialization;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    /// <summary>
    /// [Serializable] class describing an emulator variable setter
    /// </summary>
    [Serializable]
    [XmlType("Setter")]
    [XmlRoot("Setter", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    public class VariableSetter : EmulatorAction
    {
        #region Properties
        /// <summary>
        /// The variable name to set
        /// </summary>
        [XmlAttribute]
        public string VariableName { get; set; }

        /// <summary>
        /// The parameter value to use for the variable setter.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public EmulatorParameter Parameter { get; set; }

        /// <summary>
        /// An alternative to using parameter is to use an operator, this works with scalar values
        /// valid operators are: ++, --
        /// </summary>
        [XmlAttribute]
        public string Operator { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Changes a variable value to the set value
        /// </summary>
        public override void ProcessRequest(CanData request, ISO11783LegacyHM800Emulator emulator)
        {
            // Only the first variable whose name matches is changed; an unknown name is a silent
            // no-op.
            foreach (var variable in emulator.Variables)
            {
                if (variable.Name == VariableName)
                {
                    // Without a Parameter the start value is the variable's current value, so "++"
                    // alone increments it.
                    object priorValue = variable.Value;
                    object newValue = priorValue;
                    if (Parameter != null)
                    {
                        newValue = Parameter.GetParameterValue(emulator, request);
                    }

                    // Byte array values skip the operator and are passed on unchanged.
                    if (Operator != null && !(newValue is byte[]))
                    {
                        // The operator turns the value into a double, so an integer variable is
                        // stored back as a double, for example 4 becomes 5.0.
                        var val = Convert.ToDouble(newValue);
                        if (Operator == "++") val++;
                        else if (Operator == "--") val--;
                        newValue = val;
                    }

                    emulator.Logger.DebugFormatted("Changing emulator variable {0} from {1} to {2}", VariableName, priorValue, newValue);
                    emulator.SetVariableValue(VariableName, newValue);
                    break;
                }
            }
        }

        /// <summary>
        /// Validates basic syntax of a Variable Setter
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
            if (String.IsNullOrEmpty(VariableName))
            {
                throw new XmlSyntaxException(String.Format("Variable Setter {0} is missing a VariableName.", Id));
            }

            // A Parameter and an Operator may both be present, and then the operator is applied to
            // the parameter's value.
            if (Parameter != null)
            {
                Parameter.ValidateSyntax(emulator);
            }
            else if (Parameter == null && string.IsNullOrEmpty(Operator))
            {
                throw new XmlSyntaxException(string.Format("Variable Setter {0} is missing a Parameter/Operator", Id));
            }

            // Only "++" and "--" are accepted; any other non-empty operator fails validation.
            if (!string.IsNullOrEmpty(Operator) && Operator != "++" && Operator != "--")
            {
                throw new XmlSyntaxException(string.Format("Variable Setter {0} has an unsupported operator {1}", Id, Operator));
            }
        }
        #endregion
    }
}
