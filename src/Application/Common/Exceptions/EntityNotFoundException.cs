/*
 * The Guid and int overloads turn the key into a string and chain to the string overload, which
 * puts the name and key into the message and sets Key; the other constructors leave Key null.
 */
namespace DalleRio.Application.Common.Exceptions;

public class EntityNotFoundException : Exception
{
    public EntityNotFoundException() : base("Entity was not found.")
    {
    }

    public EntityNotFoundException(string message) : base(message)
    {
    }

    public EntityNotFoundException(string name, Guid key) : this(name, key.ToString())
    {
    }

    public EntityNotFoundException(string name, int key) : this(name, key.ToString())
    {
    }

    public EntityNotFoundException(string name, string key)
        : base($"Entity \"{name}\" ({key}) was not found.")
    {
        Key = key.ToString();
    }

    public string Key { get; set; }
}
