using System;
using System.Collections;

namespace URLRewriter.Config
{
    /// <summary>
    /// The rules of SiteUrls.config (/RewriterConfig/Rules/RewriterRule), in the order they are tried.
    /// </summary>
    [Serializable()]
    public class RewriterRuleCollection : CollectionBase
    {
        public virtual void Add(RewriterRule r)
        {
            this.InnerList.Add(r);
        }

        public void Insert(int index, RewriterRule r)
        {
            this.InnerList.Insert(index, r);
        }

        public RewriterRule this[int index]
        {
            get { return (RewriterRule)this.InnerList[index]; }
            set { this.InnerList[index] = value; }
        }
    }
}
