namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    ///     Represents a condition check on emulator variable values against an expected value
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy.EmulatorObject" />
    [Serializable]
    [XmlRoot(ElementName = "Condition", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    [XmlType(TypeName = "Condition")]
    public class EmulatorCondition :
        EmulatorObject
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets the logic.
        /// </summary>
        /// <value>The logic.</value>
        [XmlAttribute]
        public ConditionLogic Logic { get; set; }

        /// <summary>
        ///     Gets or sets the left parameter.
        /// </summary>
        /// <value>The left parameter.</value>
        [XmlElement(IsNullable = false)]
        public EmulatorParameter LeftParameter { get; set; }

        /// <summary>
        ///     Gets or sets the operator.
        /// </summary>
        /// <value>The operator.</value>
        public ConditionOperator Operator { get; set; }

        /// <summary>
        ///     Gets or sets the right parameter.
        /// </summary>
        /// <value>The right parameter.</value>
        [XmlElement(IsNullable = false)]
        public EmulatorParameter RightParameter { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Determines whether the specified <see cref="Logic" /> should be serialized.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance should serialize logic; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeLogic()
        {
            // None is the default value of the enum, so it is left out of the XML and restored as
            // None when the attribute is absent.
            return this.Logic != ConditionLogic.None;
        }

        /// <summary>
        ///     Determines whether this instance is met.
        /// </summary>
        /// <returns></returns>
        public bool IsMet(ISO11783LegacyHM800Emulator emulator, CanData request)
        {
            // Both sides are widened to double before comparing, so a Byte parameter and an Int32
            // parameter holding the same number compare equal.
            var left = Convert.ToDouble(this.LeftParameter.GetParameterValue(emulator, request));
            var right = Convert.ToDouble(this.RightParameter.GetParameterValue(emulator, request));

            // An unknown operator throws rather than reading as false, so a bad value surfaces on
            // the first request that evaluates this condition.
            switch (this.Operator)
            {
                case ConditionOperator.Equals:
                    return left.Equals(right);
                case ConditionOperator.NotEquals:
                    // This boxes both doubles and calls double.Equals, so NaN counts as equal to
                    // NaN here, whereas the comparison operators treat NaN as unordered.
                    return !Equals(left, right);
                case ConditionOperator.GreaterThan:
                    return left > right;
                case ConditionOperator.LessThan:
                    return left < right;
                case ConditionOperator.GreaterThanOrEqual:
                    return left >= right;
                case ConditionOperator.LessThanOrEqual:
                    return left <= right;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Validates syntax of object
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
            // Both parameters are required; a condition missing either one fails here with a
            // NullReferenceException rather than an XmlSyntaxException.
            this.LeftParameter.ValidateSyntax(emulator);
            this.RightParameter.ValidateSyntax(emulator);
        }
        #endregion
    }
}
