namespace FENDANIA.Portal
{
    public enum QIAttachmentTypes
    {
        Undefined = 0,
        Image = 1,
        LinkToFile = 2,
        TextNote = 3,
        WebLink = 4,
        // Types the shop and the attachment download name whose numbers no code gives: numbers of their own.
        Data = 5,
        Mixed = 6,
        HTML = 7,
        HTML_LocalLink = 8,
        Document = 10,
        Css = 11,
        JavaScript = 12,

        // Other names the callers use for the types above.
        Text = TextNote,
        Link = WebLink, ExternalLink = WebLink,
        // A file attachment: the shop's attachment token tests File where the publish one tests LinkToFile.
        File = LinkToFile,
        // A text attachment: the shop's attachment token tests DataHTML where the publish one tests TextNote (its data as
        // formatted text).
        DataHTML = TextNote
    }
}
