/*
 * Exception for a reference token that was missing or expired; it keeps the validation result it
 * was built from so that handlers can inspect why.
 */
using DalleRio.Application.Authorization;

namespace DalleRio.Application.Client.Authorization;

public class ReferenceTokenUnavailableException : Exception
{
    public ReferenceTokenUnavailableException(
        ReferenceTokenValidationResult referenceTokenValidationResult) : base("Refence token could not be found or is expired")
    {
        ReferenceTokenValidationResult = referenceTokenValidationResult;
    }

    public ReferenceTokenValidationResult ReferenceTokenValidationResult { get; }
}
