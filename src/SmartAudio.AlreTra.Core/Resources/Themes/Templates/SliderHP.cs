namespace SmartAudio.AlreTra.Core.Resources.Themes.Templates
{
    /// <summary>
    /// The slider images of the skin in use. The skins' art is not part of the program's files, so
    /// the sliders draw with their plain template.
    /// </summary>
    public static class SliderHP
    {
        public static void LoadSliderImages(string defaultSkin, bool useSkinTheme2)
        {
        }
    }
}
