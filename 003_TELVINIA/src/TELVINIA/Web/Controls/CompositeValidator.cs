/*
 * Groups several ASP.NET validators behind one IValidator, so a page sees a single validator that
 * runs its children in order and reports their combined result. Each child is put both in an
 * internal list and in the control tree. Validate sets each child's IsValid, and IsValid and
 * ErrorMessage only read those results, so they are meaningful after Validate.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TELVINIA.Web.Controls
{
    /// <summary>
    /// servira pour composer un reqiredfield,comparevalidator,customvalidor..etc...
    /// </summary>
    public class CompositeValidator : Control, IValidator
    {
        public void AddValidator(BaseValidator validator)
        {
            _validators.Add(validator);
            Controls.Add(validator);
        }

        public void AddValidators(IEnumerable<BaseValidator> validators)
        {
            _validators.AddRange(validators);
            for (int i = 0; i < _validators.Count; i++)
            {
                Controls.Add(_validators[i]);
            }
        }

        public void RemoveValidator(int index)
        {
            _validators.RemoveAt(index);
        }

        /// <summary>
        /// Runs the validators in order; with BreakOnFirstInvalid it stops at the first invalid one.
        /// </summary>
        public void Validate()
        {
            for (int i = 0; i < _validators.Count; i++)
            {
                IValidator validator = _validators[i];
                validator.Validate();
                // With the flag off, every child runs even after a failure, so all failing
                // messages can reach ErrorMessage.
                if (_breakOnFirstInvalid && !validator.IsValid)
                    break;
            }
        }

        public bool IsValid
        {
            get
            {
                // Reads the children's last results without running them again. A child skipped by
                // an early break keeps whatever IsValid it already had, and an empty list counts
                // as valid.
                for (int i = 0; i < _validators.Count; i++)
                {
                    IValidator validator = _validators[i];
                    if (!validator.IsValid)
                        return false;
                }

                return true;
            }
            set { throw new NotSupportedException(); }
        }

        public string ErrorMessage
        {
            get
            {
                if (_validators.Count == 0)
                    return null;
                // A single child's message is returned as is, whether or not that child is valid.
                if (_validators.Count == 1)
                    return _validators[0].ErrorMessage;

                List<string> errors = new List<string>();

                for (int i = 0; i < _validators.Count; i++)
                {
                    IValidator validator = _validators[i];
                    if (!validator.IsValid)
                        errors.Add(validator.ErrorMessage);
                }
                // For example, three children with the second and third invalid give "msg2||msg3";
                // with two or more children and none invalid, the result is an empty string.
                return string.Join("||", errors.ToArray());
            }
            set { throw new NotSupportedException(); }
        }

        private List<BaseValidator> _validators = new List<BaseValidator>();
        private bool _breakOnFirstInvalid = true;
        public bool BreakOnFirstInvalid
        {
            get { return _breakOnFirstInvalid; }
            set { _breakOnFirstInvalid = value; }
        }

        public BaseValidator[] Validators
        {
            // Returns a copy, so changing the array leaves the list untouched.
            get { return _validators.ToArray(); }
        }

        public int ValidatorsCount
        {
            get { return _validators.Count; }
        }
    }
}
