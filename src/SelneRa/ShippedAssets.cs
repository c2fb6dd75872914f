/*
 * XML-serialisable lists for asset data: a list of bundle names to prefetch, and a list of shipped
 * assets, each with a name and hash. Element names come from the attributes, not the field names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneRa
{
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "PrefetchList")]
    public class PrefetchList
    {
        [XmlArray("BundleNames")]
        public List<string> Bundles;
    }

    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "ShippedAssets")]
    public class ShippedAssets
    {
        [XmlArray("Assets")]
        public List<Asset> Assets;
    }

    /// <summary>
    /// Each field maps to a child element: `&lt;Name&gt;` and `&lt;Hash&gt;`.
    /// </summary>
    public class Asset { [XmlElement("Name")] public string Name; [XmlElement("Hash")] public string Hash; }
}
