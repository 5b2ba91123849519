namespace BoardUtilities
{
    /// <summary>The tabs a background window shows; Colors, Images and LocalImage name the same tabs for their callers.</summary>
    public enum BackgroundTabs
    {
        SolidColor,
        Gradient,
        Image,
        All,
        AllNoImageBrush,
        Colors = AllNoImageBrush,
        Images = Image,
        LocalImage = Image,
        Picture = Image,
        TransparentAndMore = All,
        CustomImage = All
    }

    /// <summary>Where a background image comes from: the capsule's media, an address, or nowhere yet.</summary>
    public enum ImageSourceType
    {
        Cache,
        Remote,
        Preview
    }

    public enum GradientType
    {
        Linear,
        Radial
    }
}
