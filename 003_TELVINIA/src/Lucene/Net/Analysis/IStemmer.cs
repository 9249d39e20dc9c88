namespace Lucene.Net.Analysis
{
    /// <summary>
    /// Interface for stemmers used for Texts33 search
    /// </summary>
    public interface IStemmer
    {
        /// <summary>
        /// Stems specified input text
        /// </summary>
        string Stem(string input);
    }
}
