namespace TorbeRen.Models
{
    /// <summary>
    /// One side-menu entry: the key MainPage navigates by, its Font Awesome icon and its title.
    /// </summary>
    public class HomeMenuItem
    {
        public HomeMenuItem(string key, string unicodeIcon, string title)
        {
            Key = key;
            UnicodeIcon = unicodeIcon;
            Title = title;
        }

        public string Key { get; set; }
        public string UnicodeIcon { get; set; }
        public string Title { get; set; }
    }
}
