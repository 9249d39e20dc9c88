using Fenrivo.WebForms.QI;
using Newtonsoft.Json;
using global::QI.DataModel;
using WebForm = Fenrivo.WebForms.Common.DataModel.Form;

namespace Fenrivo.WebForms
{
    public static class Converters
    {
        /// <summary>
        /// The browser's copy of a QI form: the same data, with the ids GetData decrypts on the way back
        /// (form, datasets, records and the ic/u fields) encrypted by the current Controller.
        /// </summary>
        public static WebForm CreateWebForm(Form form)
        {
            Controller controller = Controller.Current;
            var webForm = new WebForm
            {
                PFID = controller.EncryptID(form.PFID),
                PFPFID = controller.EncryptID(form.PFPFID),
                Caption = form.Caption,
                TimeStamp = form.TimeStamp,
                TemplateName = form.TemplateName,
                DataModule = form.DataModule == null ? null : JsonConvert.DeserializeObject<DataModule>(JsonConvert.SerializeObject(form.DataModule))
            };
            if (webForm.DataModule?.Datasets != null)
            {
                foreach (Dataset ds in webForm.DataModule.Datasets)
                {
                    ds.DSID = controller.EncryptID(ds.DSID);
                    ds.DSPFID = controller.EncryptID(ds.DSPFID);
                    ds.InnerDSDSID = controller.EncryptID(ds.InnerDSDSID);
                    ds.OuterDSDSID = controller.EncryptID(ds.OuterDSDSID);
                    ds.MasterDSPFID = controller.EncryptID(ds.MasterDSPFID);
                    ds.MasterIDParent = controller.EncryptID(ds.MasterIDParent);
                    if (ds.Records != null)
                        foreach (Record rec in ds.Records)
                            EncryptRecord(controller, rec);
                }
            }
            return webForm;
        }

        static void EncryptRecord(Controller controller, Record rec)
        {
            rec.MasterIDParent = controller.EncryptID(rec.MasterIDParent);
            rec.RecID = controller.EncryptID(rec.RecID);
            if (rec.FieldValues == null)
                return;
            foreach (FieldValue fv in rec.FieldValues)
            {
                string n = fv.Name ?? "";
                if (n == "ic" || n == "u" || n.StartsWith("ic_") || n.StartsWith("u_") || n.EndsWith(".ic") || n.EndsWith(".u")
                    || n.EndsWith(".ic_a") || n.EndsWith(".u_a") || n.EndsWith(".ic_b") || n.EndsWith(".u_b"))
                    fv.Value = controller.EncryptID(fv.Value);
            }
        }
    }

    public static class FormHelper
    {
        /// <summary>
        /// Puts the records of the source's datasets into the target's datasets with the same DSPFID
        /// (a definition gets its data); source datasets the target lacks are added.
        /// </summary>
        public static void MergeDataModules(DataModule target, DataModule source)
        {
            if (target == null || source?.Datasets == null)
                return;
            foreach (Dataset src in source.Datasets)
            {
                Dataset dst = target.Datasets.Find(d => d.DSPFID == src.DSPFID);
                if (dst == null)
                {
                    target.Datasets.Add(src);
                    continue;
                }
                if (src.MasterIDParent != null)
                    dst.MasterIDParent = src.MasterIDParent;
                dst.Records = src.Records;
            }
        }
    }
}
