namespace WASearchBar
{
    /// <summary>
    /// One search engine as Setting.json stores it. Url is a web address with %s or {query}, or a
    /// local program written "program | arguments".
    /// </summary>
    public class SimpleSearchEngineItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Url { get; set; }
        public string Color { get; set; }
    }
}
