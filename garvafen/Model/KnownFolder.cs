namespace garvafen.Model
{
    /// <summary>The known folders that KnownFolders.GetPath resolves.</summary>
    public enum KnownFolder
    {
        Contacts,
        Downloads,
        Favorites,
        Links,
        SavedGames,
        SavedSearches
    }
}
