using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Portal.Controls
{
	/// <summary>
	/// Rozšíření TextBoxu o prázdný text a povinný prvek
	/// </summary>
	public class TextBoxEx : TextBox
	{
		private bool _required = false;
		private RequiredFieldValidator _validator;

		private string _emptyValue = "**********";
		/// <summary>
		/// Text, který se objeví v prázdném TextBoxu při nastavení token:EmptyValueText
		/// </summary>
		public string EmptyValueText
		{
			get { return _emptyValue; }

			set
			{
				if (!string.IsNullOrEmpty(value) && value.StartsWith("[UI", StringComparison.InvariantCultureIgnoreCase))
				{
					TemplateHelper th = new TemplateHelper();
					_emptyValue = TemplateHelper.GetControlTexts(th.Process(value));
				}
				else
				{
					_emptyValue = value;
				}
			}
		}

		/// <summary>
		/// Jestli je prvek povinný. Při nastavení na "True" se automaticky vytvoří prvek <c>RequiredFieldValidator</c>, při nastavení na "False" se prvek smaže
		/// </summary>
		public bool Required
		{
			get { return _required; }

			set
			{
				if (_required == value) return;

				_required = value;
				if (_required)
				{
					_validator = new RequiredFieldValidator();
					_validator.ID = "validator_" + ID;
					_validator.ControlToValidate = ID;
					_validator.Display = ValidatorDisplay.Dynamic;
					_validator.ErrorMessage = " *";
					_validator.EnableClientScript = true;
					_validator.SetFocusOnError = true;
					this.Controls.Add(_validator);
				}
				else
				{
					this.Controls.Remove(_validator);
					_validator = null;
				}
			}
		}

    public override string ID
    {
      get
      {
        return base.ID;
      }

      set
      {
        base.ID = value;
        if (_validator != null)
        {
          _validator.ID = "validator_" + ID;
          _validator.ControlToValidate = ID;
          _validator.SetFocusOnError = true;
        }
      }
    }

    public RequiredFieldValidator Validator
    {
      get { return _validator; }
    }

		/// <summary>
		/// Text pole. Při nastavení se automaticky zkontroluje, jetsli je z propertou <c>EmptyValue</c>
		/// </summary>
		public override string Text
		{
			get
			{
				if (string.Equals(EmptyValueText, base.Text)) return string.Empty;
				return base.Text;
			}
			set
			{
				string newText = value;
				if (string.Equals(EmptyValueText, value)) newText = null;
				base.Text = newText;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// Nastavíme placeholder - text kdy je prázdný
			if (!string.IsNullOrEmpty(EmptyValueText))
			{
				Attributes["placeholder"] = EmptyValueText;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render (writer);

			if (_validator != null)
			{
				_validator.RenderControl(writer);
			}
		}
	}
}
