/*
 * Holds one chapter's descriptive fields, store SKUs for three platforms, loaded image and status
 * flags. A chapter with no map counts as cartoons only.
 */
using System.Xml.Serialization;
using AssetsCore;
using UnityEngine;
using ThreadPriority = System.Threading.ThreadPriority;

public class Chapter
{
    public string id;
    public string alias;
    public string map;
    public string name;
    public string version;
    public string url;
    public ulong contentLen;

    public string iosSKU;

    public string googleSKU;

    public string samsungSKU;

    public string path;

    public int order;

    public Texture2D image;

    public string error;

    public bool update;

    public bool isCartoonsOnly { get { return string.IsNullOrEmpty(map); } }

    public string PurchaseId { get { return ChapterManager.PurchaseId(this); } }

    /// <summary>
    /// True when the given id equals any of the three SKUs; a null sku matches any SKU field left
    /// null.
    /// </summary>
    public bool CheckSKU(string sku)
    {
        return iosSKU == sku || googleSKU == sku || samsungSKU == sku;
    }
}
