/*
 * Generates random strings, either with defaults or with a caller-set minimum length, number of
 * required unique characters and character options.
 */
namespace DalleRio.Application.Utilities.Random
{
    public interface IRandomStringGenerator
    {
        string Generate();

        string Generate(StringGeneratorOptions stringGeneratorOptions);

        string Generate(int minimumLength, int requiredUniqueCharacters);

        string Generate(int minimumLength, int requiredUniqueCharacters, StringGeneratorOptions stringGeneratorOptions);
    }
}
