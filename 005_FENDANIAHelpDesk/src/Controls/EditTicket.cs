/*
 * Loads a help-desk ticket named by request parameters, renders an edit form for it from an HTML
 * template, and writes the posted values back to the ticket. OnInit builds a TemplateHelper and
 * binds a one-row Repeater to the ticket, so ItemDatabound runs the template once; UnknownToken
 * and TokenProcessed hook into token processing to restrict inputs to ticket attributes and to
 * turn lookup attributes into dialog or combo-box pickers backed by hidden IC_U fields and scripts
 * registered at PreRender. SaveData walks the edit controls, validates them, copies changed values
 * into the ticket and saves it. It runs either at LoadComplete for the "Next" action or from a
 * function-link click, and redirects only when the save succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using TELVINIA.Utils;
using TELVINIA.Web;
using TELVINIA.Web.Controls;

namespace FENDANIA.HelpDesk.Controls
{
    /// <summary>
    /// Most steps are virtual, so a derived control can change how the ticket is read, which
    /// template is used, the access check, extra validation, saving and navigation.
    /// </summary>
    public class EditTicket : QIUserControl
    {
        /// <summary>
        /// Created in OnInit only for an allowed user, and used by ItemDatabound and UnknownToken
        /// to register entities that template tokens can resolve.
        /// </summary>
        protected TemplateHelper templateHelper;
        /// <summary>
        /// Set in OnInit from ReadTicket. When it is null the repeater is never bound, so the token
        /// hooks never run, and SaveData returns false.
        /// </summary>
        protected IQIHelpDeskTicket ticket;
        /// <summary>
        /// Entity that receives attributes with the TicketDesc prefix, both when inputs are built
        /// in TokenProcessed and when values are written in SaveData.
        /// </summary>
        protected IQIHelpDeskTicketDesc ticketDesc;
        /// <summary>
        /// When not null, this control gets focus in ItemDatabound after the template controls have
        /// been added.
        /// </summary>
        private Control _firstInput = null;
        /// <summary>
        /// Cleared in OnInit for a user who may not edit; OnLoad and preRender then return early,
        /// and no form is built.
        /// </summary>
        private bool _allowed = true;

        /// <summary>
        /// Set to false by any failed check in SaveData's per-control callback. It stays false for
        /// the rest of the request, and additionalValidation runs only while it is still true.
        /// </summary>
        protected bool isAllValid = true;
        /// <summary>
        /// The first control that failed validation. SaveData focuses it when isAllValid is false,
        /// so any code that clears isAllValid must also set this.
        /// </summary>
        protected Control firstInvalid = null;

        public EditTicket()
        {
            // FunctionName is used as the source of the warning SaveData logs when a text box and
            // the posted form disagree.
            this.FunctionName = "EditTicket";
        }
        /// <summary>
        /// The page setup and the template controls are created during Init, before postback data
        /// is loaded, so the dynamically added inputs exist when ASP.NET restores their posted
        /// values.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            HelpDeskController.InitializePage(this.Page, false, true);
            markExpiresImmediately();

            base.OnInit(e);

            var user = PortalController.GetUser();

            // For a user whose Active value is 2, a heading with a localized message (the key plus
            // a fallback text) is added instead of the form, _allowed is cleared and no ticket is
            // read.
            if (user.Active == 2)
            {
                var message = new System.Web.UI.HtmlControls.HtmlGenericControl("h2");
                message.Attributes["class"] = "TemporaryLoginMsg";
                message.InnerHtml = PortalController.Globalization.GetText("Text.RegNotConfirmed", "Vyčkejte do potvrzení Vaší registrace ze strany provozovatele.");
                this.Controls.Add(message);
                this._allowed = false;
                return;
            }

            // UnknownToken receives the tokens TemplateHelper does not handle itself.
            // TokenProcessed is called with each token's finished control and may replace it.
            var modulePath = getModulePath();
            templateHelper = new TemplateHelper(this, modulePath, GetTemplateName(), UnknownToken);
            templateHelper.TokenProcessedHandler = TokenProcessed;

            // The repeater goes into the ContentBody control when the template host has one
            // (searched recursively); otherwise it is added to this control directly.
            var contentBody = (Control)Utils.FindControlByID(this, "ContentBody", true);

            var repeater = new System.Web.UI.WebControls.Repeater();
            
            Control mainControl = contentBody == null ? this : contentBody;
            mainControl.Controls.Add(repeater);

            // When ReadTicket returns null, nothing is bound and the form stays empty.
            ticket = ReadTicket();
            if (ticket != null)
            {
                // The access check throws before any form control is created, so an uneditable
                // ticket never gets an editor.
                checkAccessRights(ticket);
                repeater.ItemDataBound += this.ItemDatabound;
                // A one-element array makes ItemDataBound fire exactly once, with the ticket as
                // the DataItem.
                repeater.DataSource = new object[] { ticket };
                repeater.DataBind();
            }
        }
        /// <summary>
        /// When IsTicketEditable returns false, the message it returns is raised as a
        /// DisplayableException, which stops the rest of OnInit.
        /// </summary>
        protected virtual void checkAccessRights(IQIHelpDeskTicket ticket)
        {
            string message;
            // Zobrazit formuláč pokud má zákazník práva na upravu záznamu
            if (!HelpDeskController.Security.IsTicketEditable(ticket, out message))
                throw new DisplayableException(message);
        }
        /// <summary>
        /// The ticket is found in one of three ways. TicketIC and TicketU are used when TicketIC is
        /// present; otherwise an icu value is split into IC and U; otherwise the ic parameter is
        /// used with the portal's default node as U. For example, TicketIC=15 and TicketU=3 look up
        /// the entity (15, 3).
        /// </summary>
        protected virtual IQIHelpDeskTicket ReadTicket()
        {
            string sIC = Request["TicketIC"];
            string sU = Request["TicketU"];

            // Zjistit na základě IC a U záznamu o ticketu archivovaného správcem
            long IC;
            int U;
            if (String.IsNullOrEmpty(sIC))
            {
                // Convert.ToInt64 returns 0 for a missing ic parameter and throws a
                // FormatException for a non-numeric one; only the TicketIC path checks its input
                // with TryParse.
                if (String.IsNullOrEmpty(Request["icu"]))
                {
                    IC = Convert.ToInt64(Request["ic"]);
                    U = Convert.ToInt32(PortalController.Settings.GetDefaultNode());
                }
                else
                {
                    PortalUtils.SplitICU(Request["icu"], out IC, out U);
                }
            }
            else
            {
                // If either TicketIC or TicketU is not a number, the method returns null right
                // away, without trying the iid fallback.
                if (!Int64.TryParse(sIC, out IC) || !Int32.TryParse(sU, out U))
                    return null;
            }
            // The fallback below runs only when the IC/U lookup found nothing and an iid parameter
            // is present; it then matches the InternalID attribute.
            var ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(IC, U);

            // Pokud se nenašel, může předán iid
            if (ticket == null && !String.IsNullOrEmpty(Request["iid"]))
                ticket = EntityHelper.GetEntity<IQIHelpDeskTicket>("InternalID", Request["iid"]);

            return ticket;
        }
        
        /// <summary>
        /// Override this to render the same logic with another template.
        /// </summary>
        protected virtual string GetTemplateName()
        {
            return "EditTicket.htm";
        }

        /// <summary>
        /// The save is attached to LoadComplete, which fires after postback events such as a
        /// function-link click have run. Redirection through Navigate happens only when SaveData
        /// succeeds.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!_allowed)
                return;

            this.Page.LoadComplete += delegate(Object u, EventArgs s)
            {
                if ("Next".Equals(navigationAction))
                {
                    if (SaveData(true))
                        Navigate();
                }
            };

            // Runs on every allowed load, both the first request and postbacks.
            HelpDeskController.SetAuthenticationExpiration();
        }

        protected override void preRender(EventArgs e)
        {
            base.preRender(e);

            if (!_allowed)
                return;

            // Skipped for users blocked in OnInit, so no page variables are set when there is no
            // form.
            HelpDeskUtils.SetPageVariables(this.Page);
        }


        /// <summary>
        /// Registers the ticket as the entity "Ticket" and as the default entity before Process
        /// builds the template's controls. Process is where UnknownToken and TokenProcessed get
        /// called.
        /// </summary>
        protected virtual void ItemDatabound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            if (e == null || e.Item == null || e.Item.DataItem == null)
                return;

            var ticket = e.Item.DataItem as IQIHelpDeskTicket;
            templateHelper.AddEntity("Ticket", ticket);
            templateHelper.DefaultEntity = ticket;
            var control = templateHelper.Process();

            if (control != null)
                e.Item.Controls.Add(control);

            if (_firstInput != null)
                _firstInput.Focus();
        }


        /// <summary>
        /// Handles "input" and "functionlink" tokens specially. Every token not marked Handled
        /// here, including a valid input token with its rewritten Attribute, is passed on to
        /// HelpDeskTemplateTokenHandlers.ProcessTokenInfo.
        /// </summary>
        protected virtual Control UnknownToken(TokenInfo tokenInfo)
        {
            Control control = null;
            string tokenName = tokenInfo.TokenName.ToLowerInvariant();

            if ("input".Equals(tokenName))
            {
                // The original attribute is kept under System.OrgAttribute because Attribute may
                // be rewritten below, and TokenProcessed uses the original to build localization
                // prefixes.
                string attribute = tokenInfo.GetPropertyValue("Attribute");
                tokenInfo.SetProperty("System.OrgAttribute", attribute);

                string value = attribute.ToLowerInvariant();
                // An input for any other entity is marked Handled, so its error literal is
                // returned and the default handler is skipped.
                if (!value.StartsWith("ticket.") && !value.StartsWith("ticketdesc.")) {
                    tokenInfo.Handled = true;
                    control = new System.Web.UI.LiteralControl("<span class=\"error\">Only Ticket attributes may be edited. Please check your template.</span>");
                }

                // The trailing dot separates the prefixes, so "ticket.deviceversion.x" does not
                // match here. Substring(7) removes "ticket.": "ticket.device.SerialNumber" becomes
                // "device.SerialNumber". The related Device entity, or a new empty one, is
                // registered so the rewritten attribute can be resolved.
                if (value.StartsWith("ticket.device.")) {
                    tokenInfo.SetProperty("Attribute", attribute.Substring(7));
                    if (ticket.DeviceInstance != null)
                        templateHelper.AddEntity("Device", ticket.DeviceInstance);
                    else
                        templateHelper.AddEntity("Device", EntityHelper.CreateNewEntity<IQIHelpDeskDevice>());
                }
                // Same rewrite for device versions: the "ticket." part is dropped and a
                // DeviceVersion entity is always registered, a new one when the ticket has none.
                if (value.StartsWith("ticket.deviceversion."))
                {
                    tokenInfo.SetProperty("Attribute", attribute.Substring(7));
                    if (ticket.DeviceVersionInstance != null)
                        templateHelper.AddEntity("DeviceVersion", ticket.DeviceVersionInstance);
                    else
                        templateHelper.AddEntity("DeviceVersion", EntityHelper.CreateNewEntity<IQIHelpDeskDeviceVersion>());
                }
                // Products follow the same pattern; the attribute becomes "product.<name>".
                if (value.StartsWith("ticket.product."))
                {
                    tokenInfo.SetProperty("Attribute", attribute.Substring(7));
                    if (ticket.ProductInstance != null)
                        templateHelper.AddEntity("Product", ticket.ProductInstance);
                    else
                        templateHelper.AddEntity("Product", EntityHelper.CreateNewEntity<IQIHelpDeskProduct>());
                }
                // The same for product versions.
                if (value.StartsWith("ticket.productversion.")) {
                    tokenInfo.SetProperty("Attribute", attribute.Substring(7));
                    if (ticket.ProductVersionInstance != null)
                        templateHelper.AddEntity("ProductVersion", ticket.ProductVersionInstance);
                    else
                        templateHelper.AddEntity("ProductVersion", EntityHelper.CreateNewEntity<IQIHelpDeskProductVersion>());
                }
                // Topics take the ticket's Topic, or a new entity when there is none.
                if (value.StartsWith("ticket.topic.")) {
                    tokenInfo.SetProperty("Attribute", attribute.Substring(7));
                    if (ticket.Topic != null)
                        templateHelper.AddEntity("Topic", ticket.Topic);
                    else
                        templateHelper.AddEntity("Topic", EntityHelper.CreateNewEntity<IQIHelpDeskTopic>());
                }
                // Importance uses ImportanceInstance in the same way.
                if (value.StartsWith("ticket.importance."))
                {
                    tokenInfo.SetProperty("Attribute", attribute.Substring(7));
                    if (ticket.ImportanceInstance != null)
                        templateHelper.AddEntity("Importance", ticket.ImportanceInstance);
                    else
                        templateHelper.AddEntity("Importance", EntityHelper.CreateNewEntity<IQIHelpDeskImportance>());
                }
                // Contract uses the ticket's Contract, or a new empty contract.
                if (value.StartsWith("ticket.contract."))
                {
                    tokenInfo.SetProperty("Attribute", attribute.Substring(7));
                    if (ticket.Contract != null)
                        templateHelper.AddEntity("Contract", ticket.Contract);
                    else
                        templateHelper.AddEntity("Contract", EntityHelper.CreateNewEntity<IQIHelpDeskContract>());
                }

                string displayClass;
                // The check uses the unmodified attribute string. The display class it returns is
                // not used further here.
                bool isF4Attribute = HelpDeskController.IsF4Attribute(attribute, out displayClass);

                if (isF4Attribute)
                {
                    string displayType = tokenInfo.GetPropertyValue("DisplayType");
                    // A lookup attribute whose DisplayType is ComboBox, in any letter case, gets
                    // the forced control type "ComboBox" through the "Type!" property.
                    if ("ComboBox".Equals(displayType, StringComparison.InvariantCultureIgnoreCase)) {
                        tokenInfo.AddProperty("Type!", "ComboBox");
                    }
                }

                // A Class given in the template wins. Otherwise lookup inputs get "Normal
                // F4Selection" and others get "Normal".
                if (!tokenInfo.HasProperty("Class")) {
                    tokenInfo.SetProperty("Class", "Normal" + (isF4Attribute ? " F4Selection" : ""));
                }
            }

            // Pokud je FunctionLink tak je nutné vytvořit zvlášť
            else if ("functionlink".Equals(tokenName))
            {
                // The clone keeps SaveData, SendData and Function for the click handler, while
                // those properties are removed from the token used to render the link. The link
                // gets the ID "Submit", and its onclick stores its client ID in
                // QIHelpDesk.submitButtonID.
                if (tokenInfo.HasProperty("SaveData"))
                {
                    var clonedToken = tokenInfo.Clone();
                    tokenInfo.Handled = true;
                    tokenInfo.RemoveProperty("SaveData");
                    tokenInfo.RemoveProperty("SendData");
                    control = CommonTemplateTokenHandlers.CreateFunctionLink(tokenInfo,
                        delegate (Object sender, EventArgs args) { functionLinkClicked(sender, args, clonedToken); });
                    control.ID = "Submit";
                    Utils.SetControlAttributeValue(control, "onclick", "QIHelpDesk.submitButtonID = this.id;");
                }
            }

            // This also creates the actual input control for ticket attributes that passed the
            // checks above.
            if (!tokenInfo.Handled)
                control = HelpDeskTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
            
            return control;
        }

        /// <summary>
        /// SendData defaults to true when the link does not specify it. The redirect to the link's
        /// Function happens only when SaveData reports success, so a failed validation keeps the
        /// user on the form.
        /// </summary>
        private void functionLinkClicked(object sender, EventArgs e, TokenInfo tokenInfo)
        {
            bool sendData = true;
            if (tokenInfo.HasProperty("SendData"))
            {
                sendData = Tools.ToBool(tokenInfo.GetPropertyValue("SendData"));
            }

            if (SaveData(sendData))
            {
                PortalController.Navigation.RedirectToFunction(tokenInfo.GetPropertyValue("Function"));
            }
        }

        /// <summary>
        /// Runs after each token has produced a control and may replace it through the ref
        /// parameter. For input tokens it adds lookup pickers and ticket-type scripting.
        /// </summary>
        protected virtual void TokenProcessed(TokenInfo tokenInfo, ref Control result)
        {
            string tokenName = tokenInfo.TokenName.ToLowerInvariant();

            if ("nextstep".Equals(tokenName))
            {
                HelpDeskUtils.SetOnClickValidation(result, true);
            }
                
            else if ("input".Equals(tokenName) && tokenInfo.Handled)
            {
                // The work below applies only to input tokens marked Handled once processing is
                // done.
                object attrValue;
                IEntity entity = null;

                DataPageBase dataBase = null;
                string returnColumn = null;
                // This is the possibly rewritten attribute, for example "device.SerialNumber" or
                // "Ticket.Subject".
                string attribute = tokenInfo.GetPropertyValue("Attribute");
                string propertyName = attribute;

                string propertyNameLower = propertyName.ToLowerInvariant();
                string tablePrefix;
                // The prefix runs up to and including the last dot: "ticket.device.SerialNumber"
                // gives "ticket.device.". With no dot, LastIndexOf returns -1 and the prefix is
                // empty. It is used to build localization keys for grid column headers.
                if (tokenInfo.HasProperty("System.OrgAttribute"))
                {
                    var orgAttribute = tokenInfo.GetPropertyValue("System.OrgAttribute");
                    tablePrefix = orgAttribute.Substring(0, orgAttribute.LastIndexOf(".") + 1);
                }
                else
                    tablePrefix = attribute.Substring(0, attribute.LastIndexOf(".") + 1);

                // For "Ticket.Subject" the entity is the ticket and propertyName becomes
                // "Subject". propertyNameLower keeps its "ticket." start, so none of the branches
                // below match, unless the device redirect below changes it.
                if (propertyNameLower.StartsWith("ticket."))
                {
                    entity = ticket;
                    propertyName = propertyName.Substring(7);
                    // The lower-cased name is searched for within this comma-separated list. When
                    // it is found and the ticket has a device, the attribute is pointed at
                    // "Device.<name>", so the device branch below reads it from the device.
                    if ("devicename,serialnumber,referencenumber,batchnumber".IndexOf(propertyName.ToLowerInvariant(), StringComparison.InvariantCulture) > -1)
                    {
                        if (ticket.DeviceInstance != null)
                        {
                            attribute = "Device." + propertyName;
                            propertyName = attribute;
                            propertyNameLower = propertyName.ToLowerInvariant();
                        }
                    }
                    else if ("ContractNumber".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                        tablePrefix = "Ticket.Contract.";
                    else if ("DeviceVersion".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        tablePrefix = "Ticket.DeviceVersion.";
                        returnColumn = "Version";
                    }
                }
                // This is a separate if, not an else, so that a name just redirected to "Device."
                // is handled here. Substring(7) removes "device.", and a missing device is
                // replaced by a new empty entity so property lookup still works.
                if (propertyNameLower.StartsWith("device."))
                {
                    entity = ticket.DeviceInstance;
                    propertyName = propertyName.Substring(7);
                    if (entity == null)
                        entity = EntityHelper.CreateNewEntity<IQIHelpDeskDevice>();

                }
                else if (propertyNameLower.StartsWith("deviceversion."))
                {
                    // "deviceversion." is 14 characters long.
                    propertyName = propertyName.Substring(14);
                    entity = ticket.DeviceVersionInstance;
                    if (entity == null)
                        entity = EntityHelper.CreateNewEntity<IQIHelpDeskDeviceVersion>();
                }
                else if (propertyNameLower.StartsWith("product."))
                {
                    // "product." is 8 characters long; a missing product instance is replaced by a
                    // new empty entity.
                    propertyName = propertyName.Substring(8);
                    entity = ticket.ProductInstance;
                    if (entity == null)
                        entity = EntityHelper.CreateNewEntity<IQIHelpDeskProduct>();
                }
                else if (propertyNameLower.StartsWith("productversion."))
                {
                    // "productversion." is 15 characters long.
                    propertyName = propertyName.Substring(15);
                    entity = ticket.ProductVersionInstance;
                    if (entity == null)
                        entity = EntityHelper.CreateNewEntity<IQIHelpDeskProductVersion>();
                }
                else if (propertyNameLower.StartsWith("topic."))
                {
                    // "topic." is 6 characters long.
                    propertyName = propertyName.Substring(6);
                    entity = ticket.Topic;
                    if (entity == null)
                        entity = EntityHelper.CreateNewEntity<IQIHelpDeskTopic>();
                }
                else if (propertyNameLower.StartsWith("importance."))
                {
                    // "importance." is 11 characters long.
                    propertyName = propertyName.Substring(11);
                    entity = ticket.ImportanceInstance;
                    if (entity == null)
                        entity = EntityHelper.CreateNewEntity<IQIHelpDeskImportance>();
                }
                else if (propertyNameLower.StartsWith("contract."))
                {
                    // "contract." is 9 characters long.
                    propertyName = propertyName.Substring(9);
                    entity = ticket.Contract;
                    if (entity == null)
                        entity = EntityHelper.CreateNewEntity<IQIHelpDeskContract>();
                }
                else if (propertyName.StartsWith("TicketDesc.", StringComparison.InvariantCultureIgnoreCase))
                {
                    // "TicketDesc." is 11 characters long and is matched without regard to case.
                    propertyName = propertyName.Substring(11);
                    entity = ticketDesc;
                }

                // When no branch set it, the picker returns the column named after the property
                // itself.
                if (String.IsNullOrEmpty(returnColumn))
                {
                    returnColumn = propertyName;
                }

                // A property the resolved entity lacks replaces the whole input with an error
                // message naming the attribute.
                if (!EntityHelper.HasProperty(entity, propertyName))
                {
                    result = new System.Web.UI.LiteralControl(String.Format("<span class=\"error\">Attribute \"{0}\" not found.</span>", tokenInfo.GetPropertyValue("Attribute")));
                }
                else
                {
                    attrValue = EntityHelper.GetEntityProperty(entity, propertyName);

                    // When a device attribute has no value on the device, the same-named value on
                    // the ticket is used. SaveData copies DeviceName, SerialNumber,
                    // ReferenceNumber and BatchNumber onto the ticket, so these values can be
                    // there.
                    if (attrValue == null && propertyNameLower.StartsWith("device.") && !EntityHelper.IsPropertyEmpty(ticket, propertyName))
                    {
                        attrValue = EntityHelper.GetEntityProperty(ticket, propertyName);
                    }

                    bool otherControlsVisibility = true;
                    // The TicketType input on the ticket is wired to the client: each radio item
                    // calls ticketTypeChanged on click, and the stored type is selected.
                    if ("TicketType".Equals(propertyName) && entity is IQIHelpDeskTicket)
                    {
                        TokenInfo ti = tokenInfo;
                        var tempControl = tokenInfo.MainControl;
                        if (tempControl is System.Web.UI.WebControls.RadioButtonList)
                        {
                            foreach (System.Web.UI.WebControls.ListItem item in (tempControl as System.Web.UI.WebControls.RadioButtonList).Items)
                            {
                                item.Attributes.Add("onclick", "QIHelpDesk.ticketTypeChanged(this);");
                            }
                        }
                        if (!ticket.IsPropertyEmpty("TicketType"))
                            (tempControl as System.Web.UI.WebControls.ListControl).SelectedValue = ticket.TicketType.ToString();
                        // The script is built at PreRender because ClientID and UniqueID are final
                        // only once the control sits in the page. It passes the control IDs, the
                        // display type ("combobox" when none is given) and the original value,
                        // JavaScript-encoded, or null.
                        this.PreRender += delegate(object sender, EventArgs args)
                        {
                            string extraScript = String.Empty;
                            if (tempControl is System.Web.UI.WebControls.DropDownList)
                            {
                                // The "^" in the client ID is written as "\\^" in the JavaScript
                                // string literal, so jQuery reads it as a literal character and
                                // not as selector syntax.
                                extraScript += String.Format("jQuery('#{0}').change(QIHelpDesk.ticketTypeChanged);\n", tempControl.ClientID.Replace("^", "\\\\^"));
                            }
                            PortalController.WebPage.RegisterDocReadyScript("EditTicket.TicketType", String.Format(
                                "QIHelpDesk.ticketTypeEditID = '{0}';\nQIHelpDesk.ticketTypeEditName = '{1}';\nQIHelpDesk.ticketTypeEditType = '{2}';\nQIHelpDesk.ticketTypeOrgValue = {3};\n" + extraScript,
                                tempControl.ClientID,
                                tempControl.UniqueID,
                                ti.HasProperty("DisplayType") ? ti.GetPropertyValue("DisplayType").ToLowerInvariant() : "combobox",
                                attrValue == null ? "null" : "'" + System.Web.HttpUtility.JavaScriptStringEncode(attrValue.ToString()) + "'"
                            ));
                        };
                    }
                    else if (otherControlsVisibility && HelpDeskController.IsF4Attribute(attribute, out var attrType))
                    {
                        // Keeps the control produced by the token before it is wrapped in the
                        // container, so the button can later be placed among its children.
                        var forwardControl = result;
                        // Gives the data source for this lookup type. The combo-box branch reads
                        // rows from it.
                        dataBase = getDataBaseByPrefix(attrType);
                        string displayType = tokenInfo.GetPropertyValue("DisplayType");
                        // The IDs follow the lookup type: for "Product" they are the input prefix
                        // plus "Ticket_Product", with "_dlg" for the dialog and "ICU" for the
                        // hidden field that holds the IC_U pair. SaveData has its own branch for
                        // attribute names ending in ICU.
                        string controlID = TemplateHelper.InputFieldPrefix + "Ticket_" + attrType;
                        string dlgID = controlID + "_dlg";
                        Control orgControl = tokenInfo.MainControl;

                        // Je možné že se nenachází v prvním místě
                        if (orgControl == null)
                        {
                            // When the token did not report its main control and the result is a
                            // plain container, the first TextBox inside it is used, or else the
                            // first DropDownList.
                            if (result.GetType() == typeof(Control))
                            {
                                Control selector = Utils.FindControlByType<System.Web.UI.WebControls.TextBox>(result, true);
                                if (selector == null)
                                    selector = Utils.FindControlByType<System.Web.UI.WebControls.DropDownList>(result, true);

                                if (selector != null)
                                    orgControl = (Control)selector;
                            }

                        }

                        setControlText(orgControl, attrValue);

                        // ColumnList sets the grid or combo columns, for example
                        // "ProductName,*Group". Without it, DeviceVersion shows "Version" and
                        // every other type shows the property itself.
                        string sColumnList = tokenInfo.GetPropertyValue("ColumnList");
                        string[] columns;
                        if (String.IsNullOrEmpty(sColumnList))
                        {
                            if (attrType == "DeviceVersion")
                                sColumnList = "Version";
                            else
                                sColumnList = propertyName;
                        }
                        columns = sColumnList.Split(',');
                        
                        // Everything built below goes into this container, which replaces the
                        // token's control at the end.
                        Control container = new Control();

                        container.Controls.Add(result);

                        var icuControl = new FENDANIA.Portal.Controls.HiddenFieldEx();
                        icuControl.ID = controlID + "ICU";

                        System.Web.UI.WebControls.RequiredFieldValidator reqValidator = null;
                        
                        // For each RequiredFieldValidator inside the original input's
                        // CompositeValidator, a new required validator is added for the hidden ICU
                        // field.
                        var origValidator = Utils.FindControlByID(result, "validator_" + orgControl.ID, true) as System.Web.UI.IValidator;
                        if (origValidator is CompositeValidator)
                        {
                            var cv = origValidator as CompositeValidator;
                            for (int i = 0; i < cv.Validators.Length; i++)
                            {
                                var rv = cv.Validators[i] as System.Web.UI.WebControls.RequiredFieldValidator;
                                if (rv != null)
                                {
                                    System.Web.UI.WebControls.RequiredFieldValidator icuRV = new System.Web.UI.WebControls.RequiredFieldValidator();
                                    icuRV.ControlToValidate = icuControl.ID;
                                    container.Controls.Add(icuRV);
                                }
                            }
                        }

                        // An existing link fills the hidden field with "IC_U"; for example,
                        // ProductIC 120 and ProductU 1 give "120_1".
                        if (!ticket.IsPropertyEmpty(attrType + "IC"))
                            icuControl.Value = String.Format("{0}_{1}", ticket[attrType + "IC"], ticket[attrType + "U"]);
                        
                        System.Web.UI.HtmlControls.HtmlInputButton btn = null;

                        // Dialog mode is the default when no DisplayType is given.
                        var isDialog = String.IsNullOrEmpty(displayType) || "Dialog".Equals(displayType, StringComparison.InvariantCultureIgnoreCase);

                        // The "..." button is placed before the first validator inside the
                        // original control so it sits next to the input; otherwise it is appended
                        // to the container.
                        if (isDialog)
                        {
                            btn = new System.Web.UI.HtmlControls.HtmlInputButton();
                            btn.Value = "...";
                            btn.Attributes["class"] = "F4SelectionButton";

                            int index = -1;
                            for (int i = 0; i < forwardControl.Controls.Count; i++)
                            {
                                Control fc = forwardControl.Controls[i];
                                if (fc is System.Web.UI.IValidator) {
                                    index = i;
                                    break;
                                }
                            }
                            if (index > -1 && result == forwardControl)
                            {
                                result.Controls.AddAt(index, btn);
                            }
                            else
                            {
                                container.Controls.Add(btn);
                            }

                            container.Controls.Add(icuControl);

                            // The dialog markup holds a search box, where Enter triggers the next
                            // sibling (the search button), a search button that runs the grid
                            // search with the options{dlgID} object, and the table and pager
                            // elements that the script later names as tableElement and
                            // pagerElement.
                            var resultDlg = new System.Web.UI.LiteralControl(
                                String.Format("<div id=\"{0}\" class=\"Normal F4SelectionGrid\"><input id=\"{0}_search\" type=\"text\" onkeypress=\"return QIPortalAPI.onEnterKey(event, this.nextSibling);\"><input type=\"button\" value=\"{1}\" onclick=\"QIHelpDesk.grid.search(options{0});\"><br><table id=\"{0}_grid\"></table><div id=\"{0}_gridPager\"></div></div>", 
                                    dlgID,
                                    PortalController.Globalization.GetText("Text.Search", "Hledat")
                                )
                            );
                            container.Controls.Add(resultDlg);
                        }
                        else if ("ComboBox".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
                        {
                            container.Controls.Add(icuControl);

                            // The DropDownList is refilled on every request with rows that
                            // ReadData returns for these parameters: the ticket's product as
                            // "IC_U", the return column, the current value and the current link.
                            var cboControl = orgControl as System.Web.UI.WebControls.DropDownList;
                            cboControl.Items.Clear();
                            System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection();
                            parameters.Add("productID", String.Format("{0}_{1}", ticket.ProductIC, ticket.ProductU));
                            // Importance choices depend on the ticket type. On a postback the type
                            // posted in the form field whose key ends with
                            // "ent_edt_Ticket_TicketType" is used; otherwise the stored TicketType
                            // is used; "-1" is sent when neither is present.
                            if (entity is IQIHelpDeskTicket && "ImportanceName".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                string ticketType = "-1";
                                if (IsPostBack)
                                {
                                    var ttypeValue = Request.Form.AllKeys.SingleOrDefault(item => item.EndsWith("ent_edt_Ticket_TicketType"));
                                    if (!String.IsNullOrEmpty(ttypeValue))
                                    {
                                        ticketType = Request.Form[ttypeValue];
                                    }
                                }
                                if ("-1".Equals(ticketType))
                                {
                                    if (!ticket.IsPropertyEmpty("TicketType"))
                                        ticketType = ticket.TicketType.ToString();
                                }
                                parameters.Add("ticketType", ticketType);
                            }
                            parameters.Add("returnColumn", returnColumn);
                            parameters.Add("orgValue", attrValue == null || attrValue is System.DBNull ? "" : attrValue.ToString() );

                            string orgIDvalue = "";
                            // The current link is read from the entity's <type>IC and <type>U
                            // properties; it stays an empty string when the IC is null or DBNull.
                            object forgIC = EntityHelper.GetEntityProperty(entity, attrType + "IC");
                            object forgU = EntityHelper.GetEntityProperty(entity, attrType + "U");
                            if (forgIC != null && !(forgIC is System.DBNull))
                            {
                                orgIDvalue = String.Format("{0}_{1}", forgIC, forgU);
                            }
                            parameters.Add("orgIDValue", orgIDvalue);

                            System.Collections.ArrayList items = new System.Collections.ArrayList();
                            dataBase.ReadData(parameters, items, Int32.MaxValue, 1);
                            // When rows come back, a blank first item allows an empty choice. Each
                            // row becomes an item whose value is "IC_U" and whose text joins the
                            // non-null column values with ", ", skipping columns that start with
                            // "*". For example, columns "ProductName,Code" with "Alpha" and null
                            // give the text "Alpha".
                            if (items.Count > 0)
                            {
                                cboControl.Items.Add(new System.Web.UI.WebControls.ListItem("", ""));
                                for (int i = 0; i < items.Count; i++)
                                {
                                    var row = items[i] as IEntity;
                                    string value = String.Format("{0}_{1}", row["IC"], row["U"]);
                                    string text = String.Empty;
                                    for (int j = 0; j < columns.Length; j++)
                                    {
                                        var colName = columns[j].Trim();
                                        if (colName.StartsWith("*"))
                                            continue;
                                        object val = row[colName];
                                        if (val == null || val is System.DBNull)
                                            continue;
                                        if (String.IsNullOrEmpty(text))
                                            text = val.ToString();
                                        else
                                            text = text + ", " + val.ToString();
                                    }
                                    var li = new System.Web.UI.WebControls.ListItem(text, value);
                                    // The item that matches the hidden field's IC_U value is
                                    // selected, so the stored link shows as chosen.
                                    li.Selected = value.Equals(icuControl.Value);
                                    cboControl.Items.Add(li);
                                }
                            }
                            cboControl.Attributes["onchange"] = String.Format("QIHelpDesk.changeF4ComboValue('{0}');\n", dlgID);
                        }

                        // The grid always starts with a hidden ICU column. Columns marked with "*"
                        // are still sent but hidden, so they can take part in the query. Headers
                        // are localized with tablePrefix plus the column name, falling back to the
                        // bare column name.
                        List<string> colNames = new List<string>(columns.Length + 1);
                        List<string> model = new List<string>(columns.Length + 1);
                        colNames.Add("'ICU'");
                        model.Add(String.Format("{{ name: '{0}', index: '{0}', xmlmap: '{0}', hidden: true }}", "ICU"));

                        // Pro možnost přidání dalších parametrů do filtru dotazu, definovaný je-li v názvu sloupce výraz začínající znakem '*' 
                        // dojde k tvorbě standardních vstupních prvků, které budou skryty, zároveň budou součástí dotazu na cestě 
                        // k získání nového objektu původcem akce 
                        for (int i = 0; i < columns.Length; i++)
                        {
                            string colName = columns[i].Trim();
                            bool hidden = false;
                            if (colName.StartsWith("*"))
                            {
                                colName = colName.Substring(1);
                                hidden = true;
                            }

                            colNames.Add(String.Format("'{0}'", PortalController.Globalization.GetText(tablePrefix + colName, colName)));
                            model.Add(String.Format("{{ name: '{0}', index: '{0}', xmlmap: '{0}'{1}}}", colName, hidden ? ", hidden: true " : ""));
                        }

                        // Device grids also carry hidden ProductICU and ProductName columns.
                        if (attrType == "Device")
                        {
                            colNames.Add("'ProductICU'");
                            model.Add(String.Format("{{ name: '{0}', index: '{0}', xmlmap: '{0}', hidden: true }}", "ProductICU"));

                            colNames.Add("'ProductName'");
                            model.Add(String.Format("{{ name: '{0}', index: '{0}', xmlmap: '{0}', hidden: true }}", "ProductName"));
                        }

                        // A numeric DialogHeight is written unquoted ("300" becomes 300) and any
                        // other text is quoted ("auto" becomes 'auto'). The default is '100%'.
                        string sheight = "'100%'";
                        if (tokenInfo.HasProperty("DialogHeight"))
                        {
                            int intTmp;
                            string strTmp = tokenInfo.GetPropertyValue("DialogHeight");
                            if (Int32.TryParse(strTmp, out intTmp))
                                sheight = String.Format("{0}", strTmp);
                            else
                                sheight = String.Format("'{0}'", strTmp);
                        }
                        // The double braces are String.Format escapes. The script creates global
                        // colDef{dlgID} and options{dlgID} objects, the latter a deep copy of
                        // QIHelpDesk.grid.options, and derives the data URL from the type: Product
                        // gives dataProviders/Products.aspx. DialogWidth and RowCount are inserted
                        // as they are written in the template.
                        string script = String.Format(
                            "var colDef = colDef{0} = window['colDef{0}'] = {{}};\n" +
                            "colDef.names = [{1}];\n" +
                            "colDef.model = [{2}];\n" +
                            "var optTmp = options{0} = window['options{0}'] = jQuery.extend(true, {{}}, QIHelpDesk.grid.options);\n" +
                            "optTmp.height = " + sheight + ";\n" +
                            (tokenInfo.HasProperty("DialogWidth") ? "optTmp.width = " + tokenInfo.GetPropertyValue("DialogWidth") + ";\n" : "") +
                            "optTmp.editType = '{3}';\n" +
                            "optTmp.dialogID = '{0}';\n" +
                            "optTmp.url = 'Modules/QIHelpDesk/dataProviders/{3}s.aspx';\n" +
                            "optTmp.tableElement = '{0}_grid';\n" +
                            "optTmp.pagerElement = '{0}_gridPager';\n" +
                            "optTmp.caption = '';\n" +
                            (tokenInfo.HasProperty("RowCount") ? "optTmp.rowNum = " + tokenInfo.GetPropertyValue("RowCount") + ";\n" : "") +
                            "optTmp.xmlElement = '{3}';\n" +
                            "optTmp.returnColumn = '{4}';\n" +
                            "optTmp.searchColumn = '{4}';\n" +
                            "optTmp.values.id = '{5}';\n" +
                            "optTmp.values.value = '{6}';\n",
                            dlgID,
                            String.Join(",", colNames.ToArray()),
                            String.Join(",", model.ToArray()),
                            attrType,
                            returnColumn,
                            System.Web.HttpUtility.JavaScriptStringEncode(icuControl.Value),
                            attrValue == null || attrValue is System.DBNull ? "" : System.Web.HttpUtility.JavaScriptStringEncode(attrValue.ToString())
                        );

                        // A SortBy property overrides the searchColumn set above.
                        if (tokenInfo.HasProperty("SortBy"))
                        {
                            script += String.Format(
                                "optTmp.searchColumn = '{1}';\n",
                                dlgID, 
                                tokenInfo.GetPropertyValue("SortBy")
                            );
                        }
                    
                        // Deferred to PreRender because client IDs and the control values after
                        // postback and saving are known only then. The handler appends the input
                        // and hidden-field IDs and values, the input type and, for combo boxes,
                        // the selected text.
                        this.PreRender += delegate (Object sender, EventArgs args)
                        {
                            var clientValue = Utils.GetControlValue(orgControl);
                            var icuValue = Utils.GetControlValue(icuControl);
                            script += String.Format(
                                "optTmp.textBox = '{1}';\n" +
                                "optTmp.rowIDControl = '{2}';\n" +
                                "optTmp.orgValue = '{3}';\n" +
                                "optTmp.orgIDValue = '{4}';\n", 
                                dlgID,
                                orgControl.ClientID,
                                icuControl.ClientID,
                                clientValue == null ? "" : System.Web.HttpUtility.JavaScriptStringEncode(clientValue),
                                icuValue == null ? "" : System.Web.HttpUtility.JavaScriptStringEncode(icuValue)
                            );
                            if (isDialog)
                            {
                                btn.Attributes["onclick"] = String.Format(
                                    "QIHelpDesk.openDialog('{0}', '{1}', '{0}_search', '{2}');\n",
                                    dlgID,
                                    orgControl.ClientID,
                                    icuControl.ClientID
                                );
                                script += String.Format(
                                    "optTmp.inputType = 'dialog';\n",
                                    dlgID
                                );
                            }
                            else
                            {
                                script += String.Format(
                                    "optTmp.inputType = 'combobox';\n",
                                    dlgID
                                );
                                var cboControl = orgControl as System.Web.UI.WebControls.ListControl;
                                script += String.Format(
                                    "optTmp.orgText = '{1}';\n",
                                    dlgID,
                                    cboControl.SelectedItem == null ? "" : System.Web.HttpUtility.JavaScriptStringEncode(cboControl.SelectedItem.Text)
                                );
                            }
                            // For a ticket not yet stored (IC 0), the importance picker forces the
                            // client to recompute importances for the current ticket type.
                            if (entity is IQIHelpDeskTicket && ticket.IC == 0L && "ImportanceName".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Vynucení znovunastavení importancí
                                script += "QIHelpDesk.ticketTypeChanged(null, false);\n";
                            }
                            if (reqValidator != null)
                            {
                                script += String.Format(
                                    "QIHelpDesk.requiredFields.push(options{0});\n",
                                    dlgID
                                );
                            }
                            // Both scripts are keyed by dlgID, so each lookup type registers one
                            // initialization script and one prepare script.
                            PortalController.WebPage.RegisterDocReadyScript(dlgID + "_init", script);
                            PortalController.WebPage.RegisterDocReadyScript(dlgID + "_prepare", String.Format(
                                "QIHelpDesk.prepareDialog(options{0});\n",
                                dlgID
                            ));
                        };

                    // The token's own properties are ignored from here on, and the container with
                    // the picker parts becomes the token's output.
                    tokenInfo.IgnoreProperties = true;
                    result = container;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a lookup type name, in any letter case, to its data source. A name outside the
        /// seven listed cases gives null.
        /// </summary>
        private static DataPageBase getDataBaseByPrefix(string prefix)
        {
            DataPageBase dataBase = null;

            switch (prefix.ToLowerInvariant())
            {
                case "device":
                    dataBase = new FENDANIA.HelpDesk.Data.HelpDeskDevices();
                    break;
                case "deviceversion":
                    dataBase = new FENDANIA.HelpDesk.Data.HelpDeskDeviceVersions();
                    break;
                case "product":
                    dataBase = new FENDANIA.HelpDesk.Data.HelpDeskProducts();
                    break;
                case "productversion":
                    dataBase = new FENDANIA.HelpDesk.Data.HelpDeskProductVersions();
                    break;
                case "topic":
                    dataBase = new FENDANIA.HelpDesk.Data.HelpDeskTopics();
                    break;
                case "importance":
                    dataBase = new FENDANIA.HelpDesk.Data.HelpDeskImportances();
                    break;
                case "contract":
                    dataBase = new FENDANIA.HelpDesk.Data.HelpDeskContracts();
                    break;
            }

            return dataBase;
        }

        /// <summary>
        /// Zapíše data z formuláře do databáze
        /// </summary>
        protected virtual bool SaveData(bool sendImmediately)
        {
            // Nothing is saved when no ticket was loaded; the caller then neither redirects nor
            // navigates.
            if (ticket == null)
                return false;

            // The callback is run for each edit control with its name, entity name, attribute name
            // and value. It always returns true, so the walk covers every control and failures are
            // collected in isAllValid and firstInvalid.
            processEditControls(this, delegate (Control edit, string name, string entityName, string attrName, string value)
            {
                bool isValid = true;

                // A "^req^" suffix, 5 characters long, marks a required field. An unchecked
                // CheckBox counts as invalid here because a validator does not treat it as empty.
                if (attrName.EndsWith("^req^"))
                {
                    attrName = attrName.Substring(0, attrName.Length - 5);

                    // Validátor nemusí detekovat zda je pole nevyplněno, protože se jedná o checkbox,
                    // ale toto vlastně chceme testovat
                    if (edit is System.Web.UI.WebControls.CheckBox && !(edit as System.Web.UI.WebControls.CheckBox).Checked)
                    {
                        isAllValid = false;
                        isValid = false;
                        if (firstInvalid == null)
                            firstInvalid = edit;
                    }
                }

                IEntity entity = null;
                string prefix = entityName.ToLowerInvariant();

                string checkType;
                IEntityPropertyMapper mapper;
                // Device lookup attributes are not written to the ticket here; the device-derived
                // fields are copied from DeviceInstance after the walk.
                if (HelpDeskController.IsF4Attribute(attrName, out checkType) && "Device".Equals(checkType))
                    return true;

                // Only the ticket and ticketDesc entities are written; controls for any other
                // entity are skipped.
                if (prefix.Equals("ticket"))
                    entity = ticket;
                else if (prefix.Equals("ticketdesc"))
                    entity = ticketDesc;

                if (entity == null)
                    return true;

                mapper = EntityHelper.GetEntityPropertyMapper(entity);

                // The raw posted value, read by UniqueID, is compared with the control's value
                // below.
                string formValue = Request.Form[edit.UniqueID];

                System.Web.UI.WebControls.DropDownList droplist;

                // V případě že je komponenta typu ComboBox a nemá otevřený přístup, dochází k postu, ale položky se
                // nepředají. Proto zde musíme dočasně doplnit tyto hodnoty
                if (HelpDeskController.IsF4Attribute(attrName, out checkType) && (droplist = (edit as System.Web.UI.WebControls.DropDownList)) != null)
                {
                    var controlVal = Utils.GetControlValue(droplist);
                    if (String.IsNullOrEmpty(controlVal) && !String.IsNullOrEmpty(formValue))
                    {
                        droplist.Items.Add(formValue);
                        droplist.SelectedValue = formValue;
                    }
                }

                // When a text box and the posted form disagree, a warning is logged and the
                // control is set to the posted value.
                if ((edit is System.Web.UI.WebControls.TextBox) && value != formValue)
                {
                    PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Warning, FunctionName, null, "Invalid edit (" + value + ") and form (" + formValue + ") values.");
                    Utils.SetControlValue(edit, formValue);
                }

                // The validator is found by the ID "validator_" plus the edit's ID anywhere below
                // this control, and it is run again on the server.
                var validator = Utils.FindControlByID(this, "validator_" + edit.ID, true) as System.Web.UI.IValidator;
                if (validator != null)
                {
                    validator.Validate();
                    if (!validator.IsValid)
                    {
                        isAllValid = false;
                        isValid = false;
                        if (firstInvalid == null)
                            firstInvalid = edit;
                    }
                }

                if (isValid)
                {
                    // An attribute ending in ICU updates the matching IC and U pair: "ProductICU"
                    // with "120_1" sets ProductIC 120 and ProductU 1. An empty value sets both to
                    // null. An unchanged pair is not written again; a null or DBNull stored pair
                    // counts as 0 and 0.
                    if (attrName.EndsWith("ICU"))
                    {
                        string attrICU = attrName.Substring(0, attrName.Length - 3);
                        if (String.IsNullOrEmpty(value))
                        {
                            entity[attrICU + "IC"] = null;
                            entity[attrICU + "U"] = null;
                        }
                        else
                        {
                            long icValue;
                            Int32 uValue;
                            PortalUtils.SplitICU(value, out icValue, out uValue);
                            var orgIC = entity[attrICU + "IC"];
                            var orgU = entity[attrICU + "U"];
                            long orgICvalue = 0;
                            Int32 orgUvalue = 0;
                            if (orgIC != null && !(orgIC is System.DBNull) && orgU != null && !(orgU is System.DBNull))
                            {
                                orgICvalue = (long)orgIC;
                                orgUvalue = (Int32)orgU;
                            }
                            if (orgICvalue != icValue || orgUvalue != uValue)
                            {
                                entity[attrICU + "IC"] = icValue;
                                entity[attrICU + "U"] = uValue;
                            }
                        }
                    }
                    else
                    {
                        // The property type is looked up before the "ext_" prefix is removed.
                        // Extended attributes are written both through the indexer and through
                        // mapper.SetProperty.
                        Type pType = mapper.GetPropertyType(attrName);
                        bool extAttr = false;
                        if (attrName.StartsWith("ext_"))
                        {
                            attrName = attrName.Substring(4);
                            extAttr = true;
                        }

                        // Lookup combo boxes store the selected item's text, for example "Alpha",
                        // not its "IC_U" value; the link itself comes through the ICU field.
                        if (HelpDeskController.IsF4Attribute(attrName, out checkType) && edit is System.Web.UI.WebControls.DropDownList)
                        {
                            value = null;
                            if ((edit as System.Web.UI.WebControls.DropDownList).SelectedItem != null)
                                value = (edit as System.Web.UI.WebControls.DropDownList).SelectedItem.Text;
                        }

                        object convertedValue = null;
                        // The list value "*null*" and an empty value both result in null; any
                        // other value is converted to the property's type.
                        if (edit is System.Web.UI.WebControls.ListControl && value == "*null*")
                            value = null;
                        if (!String.IsNullOrEmpty(value))
                        {
                            convertedValue = TELVINIA.Utils.TypeConverter.ChangeType(value, pType);
                        }
                        var entityValue = entity[attrName];
                        if (extAttr && entityValue == null)
                        {
                            entityValue = mapper.GetProperty(entity, attrName);
                        }
                        // The value is written only when it changes: from null to a value, or when
                        // the stored value does not Equals the new one.
                        if ((entityValue == null && convertedValue != null && !String.IsNullOrEmpty(attrName))
                            || entityValue != null && !entityValue.Equals(convertedValue))
                        {
                            entity[attrName] = convertedValue;
                            if (extAttr)
                                mapper.SetProperty(entity, attrName, convertedValue);
                        }
                    }
                }
                return true;
            });


            // Derived classes can add checks that run only when every field passed; such a check
            // must set firstInvalid whenever it clears isAllValid.
            if (isAllValid)
                additionalValidation();

            if (!isAllValid)
            {
                firstInvalid.Focus();
                return false;
            }

            // The device's name, serial, reference and batch numbers are copied onto the ticket,
            // which is why device fields are skipped during the walk.
            if (ticket.DeviceInstance != null)
            {
                ticket.DeviceName = ticket.DeviceInstance.DeviceName;
                ticket.SerialNumber = ticket.DeviceInstance.SerialNumber;
                ticket.ReferenceNumber = ticket.DeviceInstance.ReferenceNumber;
                ticket.BatchNumber = ticket.DeviceInstance.BatchNumber;

                // Pokud není vybrán produkt, potom dohledat z výrobku, protože produkt u výrobku nemusí být přímo vyplňován,
                // pokud pak není i tak vyplněn tak jednoduše dohledat přes representativní productinstance
                if (ticket.ProductIC == 0)
                {
                    long ic = ticket.DeviceInstance.ProductIC;
                    int u = ticket.DeviceInstance.ProductU;
                    if (ic == 0  && ticket.DeviceInstance.ProductRepresentativeIC > 0) {
                        ic = ticket.DeviceInstance.ProductRepresentativeIC;
                        u = ticket.DeviceInstance.ProductRepresentativeU;
                    }
                    if (ic > 0)
                    {
                        ticket.ProductIC = ic;
                        ticket.ProductU = u;
                        ticket.ProductName = ticket.ProductInstance != null ? ticket.ProductInstance.ProductName : null;
                    }
                }
            }

            // The HelpDesk setting TicketStatusEdit, for example "3", sets the status of an edited
            // ticket. A missing, negative or non-numeric setting leaves the status as it is.
            int iStatus;
            if (!Int32.TryParse(PortalController.Configuration.GetConfigurationValue("HelpDesk", "TicketStatusEdit", "-1"), out iStatus))
                iStatus = -1;
            if (iStatus > -1)
                ticket.TicketStatus = iStatus;
            // When saved without sending, ProcessStatus is set to -1.
            if (!sendImmediately)
            {
                ticket.ProcessStatus = -1;
            }
            // Any Signature property is cleared on each save.
            var tempPeopleMapper = EntityHelper.GetEntityPropertyMapper(ticket);
            if (tempPeopleMapper != null && tempPeopleMapper.HasProperty("Signature"))
            {
                ticket["Signature"] = null;
            }
            saveTicket(ticket);
            
            return true;

        }

        protected virtual void additionalValidation()
        {

        }

        /// <summary>
        /// After saving, the ticket's InternalID is stored as a string under
        /// "System.LastHelpdeskTicketSaved" in the current portal ticket's Items, or null when the
        /// ticket has no InternalID.
        /// </summary>
        protected virtual void saveTicket(IQIHelpDeskTicket ticket)
        {
            EntityHelper.SaveEntity(ticket);
            var tck = PortalController.GetTicket();
            if (tck != null)
            {
                tck.Items["System.LastHelpdeskTicketSaved"] = ticket.InternalID?.ToString();
            }
        }

        /// <summary>
        /// "Next" moves to the next action in the navigation flow; any other action reloads the
        /// current URL.
        /// </summary>
        protected virtual void Navigate()
        {
            if ("Next".Equals(navigationAction))
            {
                PortalController.Navigation.RedirectToNextAction();
            }
            else
                PortalController.Navigation.RedirectToCurrentUrl(Request);
        }
    }
}
