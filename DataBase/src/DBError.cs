/// <summary>
/// Describes the kind of error a database query raised
/// </summary>
public enum DBError
{
    /// <summary>
    /// An unknown error
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// A duplicate entry for a key
    /// </summary>
    DuplicateKeyEntry = 1,
    /// <summary>
    /// A duplicate key name
    /// </summary>
    DuplicateKeyName = 2,
    /// <summary>
    /// The password does not match
    /// </summary>
    PasswordNoMatch = 3,
    /// <summary>
    /// The password is not allowed
    /// </summary>
    PasswordNotAllowed = 4,
    /// <summary>
    /// The host is not privileged to connect
    /// </summary>
    HostNotPrivileged = 5,
    /// <summary>
    /// The host was not found
    /// </summary>
    HostNotFound = 6,
    /// <summary>
    /// The packet size was exceeded
    /// </summary>
    PacketSize = 7,
    /// <summary>
    /// The key was not found
    /// </summary>
    KeyNotFound = 8,
    /// <summary>
    /// The server is not active
    /// </summary>
    InactiveServer = 9
}
