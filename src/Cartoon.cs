/*
 * Holds one cartoon's id, its local and streaming addresses, its image path and its chapter. Url
 * returns the local file once the chapter is downloaded and the file exists.
 */
using LitJson;
using UnityEngine;

public class Cartoon
{
    public string id;
    public string name;
    public string url;
    public string streamingUrl;
    public string image;
    public string number;
    public Chapter chapter;

    public override int GetHashCode()
    {
        return id.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("Cartoon Id {0}, Name {1}, Url {2}, Image {3}, Chapter {4}", 
            id, name, Url, image, chapter.id);
    }

    public string Url
    {
        get { return ChapterManager.IsDownload(chapter) && url != null ? url : streamingUrl; }
    }
}
