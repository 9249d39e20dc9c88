/*
 * A published post entity with code, names, author, annotation, plain and HTML descriptions, a
 * publication window, a list display end date, a group link as an IC/U pair, and flags.
 */
using System;
using System.ComponentModel;
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
    public interface IQIPublishPost : IQIEntity
    {
        string Code { set; get; }
        string Name { get; set; }
        string ShortName { get; set; }
        string Author { get; set; }
        string Annotation { get; set; }
        DateTime PublicationDate { get; set; }
        DateTime PublicationEndDate { get; set; }
        DateTime DisplayInListEndDate { get; set; }
        bool Important { get; set; }
        long GroupIC { get; set; }
        int GroupU { get; set; }
        /// <summary>
        /// Hidden and Availability are ints here, unlike the bool Important.
        /// </summary>
        int Hidden { get; set; }
        int Availability { get; set; }
        string Description { get; set; }
        string DescriptionHTML { get; set; }

        bool Equals(IQIPublishPost post);
    }
}
