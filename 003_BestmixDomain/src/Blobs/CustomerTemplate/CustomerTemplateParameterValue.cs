/*
 * Extends a parameter value with customer-template flags and livestock bounds. These setters store
 * and notify without comparing to the old value, so assigning an unchanged value still raises a
 * notification. InputByUser, Required and LivestockBoundary feed the computed flags
 * IsRequiredReadOnly, IsShowOnNewScreenReadOnly and IsNotLivestockParameter, so their setters also
 * announce those flags. The data type name and the table flag come from the base class.
 */
namespace Bestmix.Domain.Blobs.CustomerTemplate
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Newtonsoft.Json;

    public class CustomerTemplateParameterValue : ParameterValue
    {
        private bool showOnNewIntermediateScreen;
        private bool inputByUser;
        private bool required;
        private bool showInAnimals;
        private bool livestockBoundary;
        private double? livestockMin;
        private double? livestockMinVisual;
        private double? livestockMax;
        private double? livestockMaxVisual;

        public CustomerTemplateParameterValue()
        {
        }

        /// <summary>
        /// Passes the id to the ParameterValue base constructor and sets nothing else, so all flags
        /// start false and all bounds null.
        /// </summary>
        public CustomerTemplateParameterValue(int parameterId) : base(parameterId)
        {
        }


        [JsonProperty("Sons")]
        [DatabaseField]
        public bool ShowOnNewIntermediateScreen
        {
            get
            {
                return showOnNewIntermediateScreen;
            }

            set
            {
                showOnNewIntermediateScreen = value;
                NotifyOfPropertyChange(() => ShowOnNewIntermediateScreen);
            }
        }


        [JsonProperty("Input")]
        [DatabaseField]
        public bool InputByUser
        {
            get
            {
                return inputByUser;
            }

            set
            {
                inputByUser = value;
                // Both read-only flags depend on InputByUser, so they are announced before the
                // property itself.
                NotifyOfPropertyChange(() => IsRequiredReadOnly);
                NotifyOfPropertyChange(() => IsShowOnNewScreenReadOnly);
                NotifyOfPropertyChange(() => InputByUser);
            }
        }


        [JsonProperty("Req")]
        [DatabaseField]
        public bool Required
        {
            get
            {
                return required;
            }

            set
            {
                required = value;
                // Required affects only the show-on-new-screen flag; IsRequiredReadOnly does not
                // read it.
                NotifyOfPropertyChange(() => IsShowOnNewScreenReadOnly);
                NotifyOfPropertyChange(() => Required);
            }
        }

        ///<summary>
        ///Return wether the parameter is editable or not
        ///</summary>
        [JsonIgnore]
        public bool IsRequiredReadOnly
        {
            get
            {
                // True for boolean parameters, for values not input by the user, and for table
                // parameters. For example, a numeric, user-entered, non-table parameter gives
                // false and stays editable.
                return DataTypeName == NorrorelDataType.Bool.Name || !InputByUser || IsTableParameter;
            }
        }

        ///<summary>
        ///Return wether the parameter is editable or not
        ///</summary>
        [JsonIgnore]
        public bool IsShowOnNewScreenReadOnly
        {
            get
            {
                // Read-only unless the value is user input and not required: InputByUser true with
                // Required false gives false, and any other pair gives true.
                return !InputByUser || Required;
            }
        }

        [JsonProperty("SIA")]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public bool ShowInAnimals
        {
            get
            {
                return showInAnimals;
            }

            set
            {
                showInAnimals = value;
                NotifyOfPropertyChange(() => ShowInAnimals);
            }
        }


        [JsonProperty("LSB")]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public bool LivestockBoundary
        {
            get
            {
                return livestockBoundary;
            }

            set
            {
                livestockBoundary = value;
                // IsNotLivestockParameter reads LivestockBoundary, so it is announced along with
                // it.
                NotifyOfPropertyChange(() => IsNotLivestockParameter);
                NotifyOfPropertyChange(() => LivestockBoundary);
            }
        }


        [JsonProperty("LSMIN")]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public double? LivestockMin
        {
            get
            {
                return livestockMin;
            }

            set
            {
                livestockMin = value;
                NotifyOfPropertyChange(() => LivestockMin);
            }
        }

        /// <summary>
        /// Has no JsonProperty or DatabaseField attribute, unlike LivestockMin.
        /// </summary>
        public double? LivestockMinVisual
        {
            get
            {
                return livestockMinVisual;
            }

            set
            {
                livestockMinVisual = value;
                NotifyOfPropertyChange(() => LivestockMinVisual);
            }
        }

        [JsonProperty("LSMAX")]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public double? LivestockMax
        {
            get
            {
                return livestockMax;
            }

            set
            {
                livestockMax = value;
                NotifyOfPropertyChange(() => LivestockMax);
            }
        }

        /// <summary>
        /// Like LivestockMinVisual, carries neither JsonProperty nor DatabaseField.
        /// </summary>
        public double? LivestockMaxVisual
        {
            get
            {
                return livestockMaxVisual;
            }

            set
            {
                livestockMaxVisual = value;
                NotifyOfPropertyChange(() => LivestockMaxVisual);
            }
        }


        [JsonIgnore]
        public bool IsNotLivestockParameter
        {
            get
            {
                // True when the parameter is not numeric or has no livestock boundary; only a
                // numeric parameter with LivestockBoundary set gives false.
                return IsNotNumericParameter || !LivestockBoundary;
            }
        }

        [JsonIgnore]
        public bool IsNotNumericParameter
        {
            get
            {
                // Compares the base class's DataTypeName with the name of the numeric data type.
                return DataTypeName != NorrorelDataType.Numeric.Name;
            }
        }
    }
}
