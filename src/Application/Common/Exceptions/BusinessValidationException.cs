/*
 * Exception that carries only the given message and adds no properties.
 */
namespace DalleRio.Application.Common.Exceptions;

public class BusinessValidationException : Exception
{
    public BusinessValidationException(string message) : base(message)
    {
    }
}
