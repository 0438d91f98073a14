namespace MagicData
{
    /// <summary>
    /// Credential token is to provide simple credential Username, Password, Database name and catalog name.
    /// </summary>
    public interface ICredentialToken
    {
        string DatabaseInstance { get; set; }
        string CatalogName { get; set; }
        string Username { get; set; }
        string Password { get; set; }
    }
}
