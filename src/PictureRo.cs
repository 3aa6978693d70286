/*
 * A named picture string, and a list of them with a separate myPicture.
 */
using System;

[Serializable]
public class PictureRo
{
    public string name;
    public string picture;
}

[Serializable]
public class PicturesRo
{
    public string myPicture;
    public PictureRo[] pictures;
}
