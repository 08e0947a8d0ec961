/*
 * Content validator that reports an error when an image field value lacks alt text. Media Library
 * values with no content type are exempt.
 */
using Sitecore.Data.Fields;
using Sitecore.Data.Validators;
using Sitecore.Shell.Applications.ContentEditor;
using System;

namespace Dortenex.M.SiteCore.Integration.Components.Validators
{
    [Serializable]
    public class MImageAltFieldValidator : StandardValidator
    {
        public MImageAltFieldValidator()
        {
        }

        /// <summary>
        /// Deserialization constructor that goes with the Serializable attribute.
        /// </summary>
        public MImageAltFieldValidator(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
          : base(info, context)
        {
        }

        public override string Name => "MImageAltFieldValidator";

        /// <summary>
        /// A missing field, an empty value and an empty image element all pass. A value with a
        /// mediaid and no content type passes without an alt check; every other image value needs a
        /// non-empty alt attribute.
        /// </summary>
        protected override ValidatorResult Evaluate()
        {
            var field = GetField();
            if (field == null)
            {
                return ValidatorResult.Valid;
            }

            var controlValidationValue = ControlValidationValue;
            if (string.IsNullOrEmpty(controlValidationValue))
            {
                return ValidatorResult.Valid;
            }

            // Exact, case-sensitive match for the bare empty image element only; any added
            // whitespace or attribute falls through to the checks below.
            if (string.Compare(controlValidationValue, "<image />", StringComparison.InvariantCulture) == 0)
            {
                return ValidatorResult.Valid;
            }

            var xmlValue = new XmlValue(controlValidationValue, "image");
            // An image that has a content type is still checked for alt, even when it also has a
            // mediaid.
            if (string.IsNullOrWhiteSpace(xmlValue.GetAttribute("dortenex-content-type")) && !string.IsNullOrWhiteSpace(xmlValue.GetAttribute("mediaid")))
            {
                return ValidatorResult.Valid;
            }

            if (!string.IsNullOrEmpty(xmlValue.GetAttribute("alt")))
            {
                return ValidatorResult.Valid;
            }

            Text = GetText("Alternate text is missing in the Image field \"{0}\".", field.DisplayName);
            return GetFailedResult(ValidatorResult.Error);
        }

        /// <summary>
        /// Error is the most severe result this validator can report.
        /// </summary>
        protected override ValidatorResult GetMaxValidatorResult()
        {
            return GetFailedResult(ValidatorResult.Error);
        }
    }
}
