// Stands in for the QI client library's data model (QI.DataModel, not served): a form with its data module,
// datasets, field definitions and records, as the QI application server sends them (XML, see XmlHelper)
// and as the web forms pass them on (JSON).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace QI.DataModel
{
    public class Form
    {
        [XmlAttribute] public string PFID { get; set; }
        [XmlAttribute] public string PFPFID { get; set; }
        [XmlAttribute] public string Caption { get; set; }
        [XmlAttribute] public string TemplateName { get; set; }
        /// <summary>Version of the form definition; a cached definition is valid while it matches.</summary>
        [XmlAttribute] public string TimeStamp { get; set; }
        public DataModule DataModule { get; set; }
    }

    public class DataModule
    {
        [XmlElement("Dataset")]
        public List<Dataset> Datasets { get; set; } = new List<Dataset>();

        /// <summary>
        /// Takes the records of the other module's datasets into the datasets of this one with the same DSPFID
        /// (replacing them, or adding them when appendRecords); datasets this one lacks are added.
        /// </summary>
        public void MergeDataModules(DataModule other, bool appendRecords)
        {
            if (other?.Datasets == null)
                return;
            foreach (var src in other.Datasets)
            {
                var dst = Datasets.FirstOrDefault(d => d.DSPFID == src.DSPFID);
                if (dst == null)
                {
                    Datasets.Add(src);
                    continue;
                }
                dst.MasterIDParent = src.MasterIDParent ?? dst.MasterIDParent;
                if (!appendRecords || dst.Records == null)
                    dst.Records = new List<Record>();
                dst.Records.AddRange(src.Records ?? new List<Record>());
            }
        }
    }

    public class Dataset
    {
        [XmlAttribute] public string DSID { get; set; }
        [XmlAttribute] public string DSPFID { get; set; }
        [XmlAttribute] public string InnerDSDSID { get; set; }
        [XmlAttribute] public string OuterDSDSID { get; set; }
        [XmlAttribute] public string MasterDSPFID { get; set; }
        [XmlAttribute] public string MasterIDParent { get; set; }
        [XmlAttribute] public string Caption { get; set; }
        [XmlElement("Field")]
        public List<Field> Fields { get; set; } = new List<Field>();
        [XmlElement("Record")]
        public List<Record> Records { get; set; } = new List<Record>();
    }

    public class Field
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Caption { get; set; }
        [XmlAttribute] public string Type { get; set; }
        [XmlAttribute] public int Size { get; set; }
        [XmlAttribute] public bool ReadOnly { get; set; }
        [XmlAttribute] public bool Required { get; set; }
    }

    public class Record
    {
        [XmlAttribute] public string RecID { get; set; }
        [XmlAttribute] public string MasterIDParent { get; set; }
        /// <summary>Position in the dataset; -1 for a new record.</summary>
        [XmlAttribute] public int RecNo { get; set; }
        [XmlElement("FieldValue")]
        public List<FieldValue> FieldValues { get; set; } = new List<FieldValue>();
    }

    public class FieldValue
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }
}
