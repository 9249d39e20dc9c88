/*
 * Turns web-service output into portal controls. CreateWsdlProxy downloads a WSDL and generates a
 * SOAP proxy with CodeDom. It adds a GetWebRequest override that turns off keep-alive, compiles
 * the proxy in memory and caches the resulting type per URL. ProcessWSCallResult reads an XML
 * reply into lists of FormEntity using XPath expressions taken from configuration data
 * definitions. It stores each list in the caller's resultEntities dictionary under a unique key,
 * renders an optional result template against them, and can push them back to the owner
 * TemplateHelper. CreateDataList and EnumAttributes look up the owner TemplateHelper from the
 * token and render a template several times, once per entity or once per attribute.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.Services.Description;
using System.Web.UI;
using System.Xml;
using TELVINIA.QIPortal.Extensions.TemplateHandlers;
using TELVINIA.Utils.Data;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Xml;
using Microsoft.CSharp;
using FENDANIA.HelpDesk;
using FENDANIA.Portal;

namespace TELVINIA.QIPortal.Extensions
{
    public class Common
    {
        #region CreateWsdlProxy

        /// <summary>
        /// Cache of compiled proxy types keyed by the exact URL string. A hit skips the download,
        /// code generation and compilation, and nothing in this class removes entries.
        /// </summary>
        static Dictionary<string, Type> _generatedTypes = new Dictionary<string, Type>();

        public static Type CreateWsdlProxy(string url)
        {
            Type result;
            // Cached type for this URL, so a given URL is compiled only the first time.
            if (_generatedTypes.TryGetValue(url, out result)) return result;

            // Namespace the generated proxy and data types are emitted into.
            string ns = "TELVINIA.WebService.Imported";

            //download the WSDL
            WebClient wc = new WebClient();
            // The WSDL is read straight from the given URL, so the URL must return a WSDL
            // document.
            Stream stream = wc.OpenRead(url);
            ServiceDescription description = ServiceDescription.Read(stream);

            //initialize a service description importer
            ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
            importer.AddServiceDescription(description, null, null);
            // Selects the SOAP protocol binding of the service description for proxy generation.
            importer.ProtocolName = "Soap";

            //generate a proxy client
            CodeNamespace n = new CodeNamespace(ns);
            CodeCompileUnit u = new CodeCompileUnit();
            u.Namespaces.Add(n);
            // Import fills the CodeNamespace with the client proxy and the types its messages use.
            ServiceDescriptionImportWarnings warnings = importer.Import(n, u);

            //generate the proxy code
            StringWriter stringWriter = new StringWriter();
            CSharpCodeProvider icc = new CSharpCodeProvider();
            CodeGeneratorOptions gop = new CodeGeneratorOptions();
            gop.BlankLinesBetweenMembers = true;
            gop.BracingStyle = "C";
            gop.ElseOnClosing = true;
            // The compile unit is rendered to C# text so the keep-alive override can be spliced in
            // as a string before compiling.
            icc.GenerateCodeFromCompileUnit(u, stringWriter, gop);
            string code = stringWriter.ToString();

            //Add keepAlive support
            //---------------------
            string webDir = HostingEnvironment.MapPath("~");
            string serviceName = description.Services[0].Name;

            // The last '}' closes the namespace and the one before it closes the last type
            // written, so the text inserted at pos lands inside that type. For source ending
            // "...}\n}", pos points at the first of those two braces.
            int pos = code.LastIndexOf("}");
            pos = code.LastIndexOf("}", pos - 1);

            // Only the GetWebRequest override is live code: it disables KeepAlive on every request
            // the proxy makes. The remainder sits inside a C# block comment within the generated
            // source, so it compiles to nothing.
            string postCode =
                @"
protected override System.Net.WebRequest GetWebRequest(Uri uri)
{
 System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest) base.GetWebRequest(uri);
 webRequest.KeepAlive = false;
 return webRequest;
}

/*
public System.IO.MemoryStream ResponseStream = new System.IO.MemoryStream();

protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest request)
{
  System.Net.HttpWebResponse webResponse = (System.Net.HttpWebResponse) base.GetWebResponse(request);

  System.IO.Stream stream = webResponse.GetResponseStream();
  long pos = stream.Position;
  CopyStream(stream, ResponseStream);
  stream.Position = pos;


  return webResponse;
}


public static void CopyStream(System.IO.Stream source, System.IO.Stream destination)
{
    byte[] buffer = new byte[32768];

    bool copying = true;

    while (copying)
    {
        int bytesRead = source.Read(buffer, 0, buffer.Length);
        if (bytesRead > 0)
        {
            destination.Write(buffer, 0, bytesRead);
        }
        else
        {
            destination.Flush();
            copying = false;
        }
    }
}
*/
";
            // The insert goes before the closing brace found above, making the method a member of
            // that type.
            code = code.Insert(pos, postCode);


            // The references cover what the generated proxy uses: System for WebRequest,
            // System.XML for serialization attributes, and System.Web.Services for the SOAP client
            // base class.
            CompilerParameters icp = new CompilerParameters();
            icp.ReferencedAssemblies.Add("System.dll");
            icp.ReferencedAssemblies.Add("System.XML.dll");
            icp.ReferencedAssemblies.Add("System.Web.Services.dll");
            icp.GenerateExecutable = false;
            // The assembly is built in memory and loaded, with no output file left for callers to
            // manage.
            icp.GenerateInMemory = true;

            //compile it
            CompilerResults results = icc.CompileAssemblyFromSource(icp, new string[] { code });
            // A non-zero compiler exit code ends the call with a generic exception. Nothing is
            // cached in that case, so the next call for the URL tries again.
            if (results.NativeCompilerReturnValue != 0)
            {
                throw new Exception("Chyba kompilace");
            }
            Assembly asm = results.CompiledAssembly;

            Type[] tt = asm.GetTypes();
            // Whichever type the compiled assembly lists first is what gets cached and returned.
            result = tt[0];

            _generatedTypes.Add(url, result);

            return result;
        }
        #endregion

        #region ProcessWSCallResult
        /// <summary>
        /// Returns null when the reply or dataDefs is empty. dataDefs is a comma-separated list of
        /// configuration definition names, and each one supplies the XPath settings Collection,
        /// Record, Field, FieldName and FieldValue (plus optional CollectionId and
        /// DataType.&lt;name&gt;). Every collection node becomes a new entry in resultEntities,
        /// every record a FormEntity, and every named field a value on it. The method then renders
        /// resultTemplate and returns that control, or null when no template is given.
        /// </summary>
        public static Control ProcessWSCallResult(TokenInfo tokenInfo, string resultTemplate, Dictionary<string, List<IEntity>> resultEntities, ProcessTokenDelegate unknownToken, string dataDefs, string wsCallResult)
        {
            if (string.IsNullOrEmpty(wsCallResult) || string.IsNullOrEmpty(dataDefs)) return null;
            XmlDocument d = new XmlDocument();
            // Malformed XML makes LoadXml throw; that happens outside the try below, so the
            // exception reaches the caller.
            d.LoadXml(wsCallResult);

            //Parse Data Definitions
            string[] defs = dataDefs.Split(',');
            List<IEntity> resultEntityCollection = null;
            IEntity resultEntity = null;
            Control resultControl = null;
            for (int i = 0; i < defs.Length; i++)
            {
                // Trimmed so "DefA, DefB" yields the names "DefA" and "DefB".
                string def = defs[i].Trim();

                //clGetRecord	
                //clGetRecords	
                string co = PortalController.Configuration.GetConfigurationValue(def, "Collection");

                //clGetRecord	
                //clGetRecords	
                string coid = tokenInfo.GetPropertyValue("CollectionId");
                // A CollectionId property on the token takes precedence over the definition's
                // value. Either way it is an XPath evaluated relative to each collection node.
                if (string.IsNullOrEmpty(coid)) coid = PortalController.Configuration.GetConfigurationValue(def, "CollectionId");

                //	//rec	                
                //	//rows	
                string r = PortalController.Configuration.GetConfigurationValue(def, "Record");

                //	//f	
                //	//col	
                string f = PortalController.Configuration.GetConfigurationValue(def, "Field");
                //	@name	
                //	@columnName	
                string fn = PortalController.Configuration.GetConfigurationValue(def, "FieldName");
                //	@value	
                //	ti	
                string fv = PortalController.Configuration.GetConfigurationValue(def, "FieldValue");

                //	WScolls	
                XmlNodeList colls = XPathCache.SelectNodes(d, co);
                // A definition whose Collection XPath returns null is skipped.
                if (colls == null) continue;

                //for coll in WScolls	
                foreach (XmlNode coll in colls)
                {
                    //Nova entita pro ulozeni vysledku

                    List<IEntity> entityCollection = new List<IEntity>();

                    //collId = collectionId odchyceno z portalu nebo z wiki nebo 	
                    string collId = coid;

                    // When the CollectionId XPath matches nothing, collId keeps the expression
                    // text itself as its key. When it matches an element, Value is null and the
                    // fallback below applies.
                    if (!string.IsNullOrEmpty(coid))
                    {
                        //	//collection//collectionId	
                        XmlNode collIdNode = XPathCache.SelectSingleNode(coll, coid);
                        if (collIdNode != null)
                            collId = collIdNode.Value;
                    }

                    //Pokud je id kolekce stale null, dej defaultni id kolekce jako id vstupni definice dat
                    //Nazev kolekce se nastavi, pokud id kolekce existuje v promenne resultEntities, tento nazev se pouzije i pri nastaveni 
                    //odkazovaci property v templatu, a to nastavena jako odkazovaný název kolekce = "Data";
                    if (string.IsNullOrEmpty(collId))
                        collId = def;

                    // Keys are made unique by suffixing. If "Orders" and "Orders_1" already exist,
                    // j ends at 2 and the key becomes "Orders_2". This includes keys the caller
                    // placed in the dictionary before the call.
                    if (resultEntities.ContainsKey(collId))
                    {
                        int j = 1;
                        while (resultEntities.ContainsKey(string.Format("{0}_{1}", collId, j)))
                            j++;

                        collId = string.Format("{0}_{1}", collId, j);

                    }

                    // The list is registered before it is filled; it is filled afterwards through
                    // the same reference.
                    resultEntities.Add(collId, entityCollection);

                    //	//rec	hledani rows		v coll		
                    //	//rows
                    XmlNodeList recs = XPathCache.SelectNodes(coll, r);
                    for (int j = 0; j < recs.Count; j++)
                    {
                        //for rec in recs	
                        XmlNode rec = recs[j];
                        //	Nova entita	automaticky FormEntity
                        var iEntity = new FormEntity();
                        // FormEntity accepts any property name, so field names coming from the XML
                        // need no declaration.
                        entityCollection.Add(iEntity);

                        //Tady se zpracuji polozky vstupu
                        XmlNodeList flds = XPathCache.SelectNodes(rec, f);
                        for (int k = 0; k < flds.Count; k++)
                        {
                            //	for fld in rec//f	
                            XmlNode fld = flds[k];
                            //		n	fld//@name	
                            string n = null;
                            string col = null;
                            XmlNode nAttr = XPathCache.SelectSingleNode(fld, fn);
                            if (nAttr != null) n = nAttr.Value;

                            // Fields without a name are skipped. A missing value leaves col null,
                            // and the name is still set.
                            if (string.IsNullOrEmpty(n))
                                continue;

                            //		col	fld//ti	
                            XmlNode colAttr = XPathCache.SelectSingleNode(fld, fv);
                            if (colAttr != null) col = colAttr.Value;

                            Type t = null;
                            // An optional per-field type comes from the key "DataType.<field
                            // name>", for example "DataType.Price". With no such setting t stays
                            // null.
                            var dataType = PortalController.Configuration.GetConfigurationValue(def, "DataType." + n);
                            if(!string.IsNullOrEmpty(dataType))
                            {
                                t = CommonTypeResolver.GetType(dataType);
                            }

                            iEntity.SetValue(n, col, t);
                        }
                    }
                }
            }

            //Provedeni UI Script - cyklus dle poctu prvku resultEntites
            //pro vsechny prvky vstupu, protoze muze vstuoovat i vicero seznamu

            if (resultEntities.Count == 0)
                return null;

            TemplateHelper th;
            //Vytvoreni resultu 

            resultControl = null;
            //Nastav defaultni vstup jako prvni z resultEntity
            resultEntity = null;
            
            // The default entity is the first record of the first collection the dictionary
            // enumerates. When that collection is empty, resultEntity stays null and no entities
            // are added to the template.
            resultEntityCollection = resultEntities.First().Value;
            if (resultEntityCollection.Count > 0)
            {
                resultEntity = resultEntityCollection[0];
            }

            // Only template creation and rendering sit inside the try.
            try
            {
                if (!string.IsNullOrEmpty(resultTemplate))
                {

                    th = new TemplateHelper(null, FunctionModule.None, resultTemplate, unknownToken);
                    if (resultEntity != null)
                    {
                        th.DefaultEntity = resultEntity;
                        // The default record is exposed as "Data", and each collection's first
                        // record under its own key.
                        th.AddEntity("Data", resultEntity);
                        foreach (var re in resultEntities)
                        {
                            if (re.Value != null && re.Value.Count > 0)
                                th.AddEntity(re.Key, re.Value.First());
                        }
                    }

                    // CopyDataFromOwner holds semicolon-separated entity names that are copied
                    // from the owner template helper into this template before it renders.
                    var ce = tokenInfo.GetPropertyValue("CopyDataFromOwner");
                    if (!string.IsNullOrEmpty(ce))
                    {
                        TemplateHelper
                         .GetInstanceFromToken(tokenInfo)
                         .CopyEntities(ce.Split(';'), th);
                    }

                    resultControl = th.Process();
                }


            }
            catch (Exception ex)
            {
                // A rendering error becomes a literal showing its message, so the page still gets
                // a control.
                resultControl = new LiteralControl(ex.Message);
            }


            // This runs whether or not a template was given or rendering failed. With "*", every
            // non-empty collection is pushed to the owner under its key. Otherwise only the listed
            // keys found in resultEntities are pushed, and "Data" receives resultEntity even when
            // that is null.
            if (tokenInfo != null && tokenInfo.HasProperty("CopyDataToOwner"))
            {
                var ce = tokenInfo.GetPropertyValue("CopyDataToOwner");
                var ownerTh = TemplateHelper.GetInstanceFromToken(tokenInfo);
                if (ownerTh != null)
                {
                    ownerTh.AddEntity("Data", resultEntity);
                    if ("*".Equals(ce.Trim()))
                    {
                        foreach (var re in resultEntities)
                        {
                            if (re.Value != null && re.Value.Count > 0)
                                ownerTh.AddEntity(re.Key, re.Value);
                        }

                    }
                    else
                    {
                        var names = ce.Split(';');
                        for (var i = 0; i < names.Length; i++)
                        {
                            // Names are trimmed, so "Orders; Items" matches the keys "Orders" and
                            // "Items".
                            var en = names[i].Trim();
                            List<IEntity> entities;
                            if (resultEntities.TryGetValue(en, out entities))
                            {
                                ownerTh.AddEntity(en, entities);
                            }

                        }

                    }


                }
            }

            return resultControl;
        }

        /// <summary>
        /// Vytvoreni datasource pro cyklus
        /// </summary>
        public static Control CreateDataList(TokenInfo tokenInfo, Dictionary<string, List<IEntity>> resultEntities, 
                                    ProcessTokenDelegate unknownToken, TokenProcessedDelegate tokenProcessedHandler)
        {
            // Renders HeaderTemplate once, ItemTemplate once per entity and FooterTemplate once,
            // in that order, as children of one container. Each template that is missing is
            // skipped.
            var result = new Control();
           
            TemplateHelper th;
            // The owner helper supplies the "Form" entity and the InputsValidationGroup value, and
            // both are handed to every template below.
            var ownerTh = TemplateHelper.GetInstanceFromToken(tokenInfo);

            IEntity entity = ownerTh.GetEntity("Form");



            string inputsValidationGroup = null;
            object ig;
            // The group is taken only when the stored value is a string.
            if (ownerTh.UserValues.TryGetValue("InputsValidationGroup", out ig))
                inputsValidationGroup = ig as String;

            var xhtml = tokenInfo.GetPropertyValue("HeaderTemplate");
            if (!string.IsNullOrEmpty(xhtml))
            {
                th = new TemplateHelper(null, FunctionModule.None, xhtml, unknownToken);
                if (tokenProcessedHandler != null) th.TokenProcessedHandler = tokenProcessedHandler;
                if (entity != null)
                {
                    th.AddEntity("Form", entity);
                }

                if (!string.IsNullOrEmpty(inputsValidationGroup))
                {
                    // The validation group is copied only when it is non-empty.
                    th.KeepUserValues = true;
                    th.UserValues["InputsValidationGroup"] = inputsValidationGroup;
                }

                result.Controls.Add(th.Process());
            }

            xhtml = tokenInfo.GetPropertyValue("ItemTemplate");
            if (!string.IsNullOrEmpty(xhtml))
            {
                th = new TemplateHelper(null, FunctionModule.None, xhtml, unknownToken);
                if (tokenProcessedHandler != null) th.TokenProcessedHandler = tokenProcessedHandler;
                if (entity != null)
                {
                    th.AddEntity("Form", entity);
                }

                if (!string.IsNullOrEmpty(inputsValidationGroup))
                {
                    th.KeepUserValues = true;
                    th.UserValues["InputsValidationGroup"] = inputsValidationGroup;
                }


                List<IEntity> entities = null;
                var entityName = tokenInfo.GetPropertyValue("Entity");
                // Without an Entity property, the first entry of resultEntities supplies both the
                // name and the list. If resultEntities is empty, entities stays null and no items
                // render.
                if (string.IsNullOrEmpty(entityName))
                {
                    if (resultEntities.Count > 0)
                    {
                        var first = resultEntities.FirstOrDefault();
                        entityName = first.Key;
                        entities = first.Value;

                    }

                }
                else
                {
                    // Lookup order for a named entity: resultEntities first, then the owner's
                    // entity list, then the owner's single entity wrapped in a one-item list.
                    if (!resultEntities.TryGetValue(entityName, out entities))
                    {
                        var e = ownerTh.GetEntities(entityName);
                        if (e != null)
                        {
                            entities = new List<IEntity>(e);
                        }
                        else
                        {
                            var en = ownerTh.GetEntity(entityName);
                            if (en != null)
                            {
                                entities = new List<IEntity>();
                                entities.Add(en);
                            }
                        }
                    }
                }

                if (entities != null)
                {
                    // One helper is reused for all items. Before each Process call, the default
                    // entity and the entries under entityName and "Data" are replaced, so three
                    // entities produce three item controls, each bound to its own record.
                    for (var i = 0; i < entities.Count; i++)
                    {
                        var e = entities[i];
                        th.DefaultEntity = e;
                        th.AddEntity(entityName, e);
                        th.AddEntity("Data", e);
                        result.Controls.Add(th.Process());

                    }

                }
            }

            xhtml = tokenInfo.GetPropertyValue("FooterTemplate");
            if (!string.IsNullOrEmpty(xhtml))
            {
                th = new TemplateHelper(null, FunctionModule.None, xhtml, unknownToken);
                if (tokenProcessedHandler != null) th.TokenProcessedHandler = tokenProcessedHandler;
                if (entity != null)
                {
                    th.AddEntity("Form", entity);
                }

                if (!string.IsNullOrEmpty(inputsValidationGroup))
                {
                    th.KeepUserValues = true;
                    th.UserValues["InputsValidationGroup"] = inputsValidationGroup;
                }
                result.Controls.Add(th.Process());
            }

            return result;


        }

        #endregion

        #region EnumAttributes
        /// <summary>
        /// Provede iteraci vsech atributu a iteraci pres zadany xhtml tempate
        /// </summary>
        public static Control EnumAttributes(TokenInfo tokenInfo)
        {

            // The owner helper supplies the "Form" entity and the entity named by the token's
            // Entity property.
            var th = TemplateHelper.GetInstanceFromToken(tokenInfo);

            IEntity entity = th.GetEntity("Form");
            IEntity attrEntity = th.GetEntity(tokenInfo.GetPropertyValue("Entity"));

            // Without that entity, no control is produced.
            if (attrEntity == null)
                return null;

            // This array is captured by the token handler below and overwritten before each
            // Process call, so the AttributeName and AttributeValue tokens read the pair currently
            // being rendered.
            var attr = new string[2];
            th = new TemplateHelper(null, FunctionModule.None, tokenInfo.GetPropertyValue("Template"), 
                    ti =>
                {
                    // Lower-casing makes the token names case-insensitive. Both values are
                    // HTML-encoded, and all other tokens get null from this handler.
                    var name = ti.TokenName.ToLowerInvariant();
                    if ("attributename".Equals(name))
                    {
                        ti.Handled = true;
                        ti.IgnoreProperties = true;
                        return new LiteralControl(HttpUtility.HtmlEncode(attr[0]));
                    }

                    if ("attributevalue".Equals(name))
                    {
                        ti.Handled = true;
                        ti.IgnoreProperties = true;
                        return new LiteralControl(HttpUtility.HtmlEncode(attr[1]));
                    }
                    return null;
                    
                });

            if (entity != null)
            {
                th.AddEntity("Form", entity);
            }

            var result = new Control();
            var values = attrEntity.GetValues();
            foreach (KeyValuePair<String, Object> item in values)
            {
                attr[0] = item.Key;
                // A null value renders as an empty string; any other value renders through
                // ToString.
                attr[1] = item.Value == null ? string.Empty : item.Value.ToString();

                // One rendered copy of the template per name/value pair, in the order GetValues
                // enumerates them.
                result.Controls.Add(th.Process());

            }
            return result;


        }
        #endregion
    }
}
