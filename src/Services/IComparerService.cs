/*
 * Equality checks for generic arrays, int arrays and whole models.
 */
namespace telbevo.Services
{
    public interface IComparerService
    {
        bool AreArraysEqual<T>(T[] array1, T[] array2);
        bool AreIntArraysEqual(int[] array1, int[] array2);
        bool AreModelsEqual<T>(T model1, T model2);
    }
}
