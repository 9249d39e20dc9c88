/*
 * Exception for a failed form check that carries the id of the field concerned.
 */
using System;

namespace Fenrivo.WebForms {
    public class FormValidationException : Exception {
        public FormValidationException(string fieldId, string message)
            : base(message) {
            this.FieldId = fieldId;
        }

        public string FieldId { get; private set; }
    }
}
