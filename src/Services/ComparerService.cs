using System.Reflection;

namespace telbevo.Services
{
    public class ComparerService : IComparerService
    {
        /// <summary>
        /// Compares element by element in order, so the same items in a different order count as
        /// unequal; throws if either array is null.
        /// </summary>
        public bool AreArraysEqual<T>(T[] array1, T[] array2)
        {
            bool isEqual = true;
            if (array1.Length != array2.Length)
            {
                isEqual = false;
            }
            else
            {
                for (int i = 0; i < array1.Length; i++)
                {
                    if (ArePropertiesEqual(array1[i], array2[i]) == false)
                    {
                        isEqual = false;
                        break;
                    }
                }
            }
            return isEqual;
        }
        public bool AreIntArraysEqual(int[] array1, int[] array2)
        {
            bool isEqual = true;
            if (array1.Length != array2.Length)
            {
                isEqual = false;
            }
            else
            {
                for (int i = 0; i < array1.Length; i++)
                {
                    if (array1[i] != array2[i])
                    {
                        isEqual = false;
                        break;
                    }
                }
            }
            return isEqual;
        }
        public bool AreModelsEqual<T>(T model1, T model2)
        {
            //As both models are from the same Type
            //it's fine to iterate thru the properties of one
            return ArePropertiesEqual<T>(model1, model2);
        }
        /// <summary>
        /// Uses the public properties of the declared type T, indexers aside, and compares each pair
        /// with Object.Equals, so reference-type properties without an Equals override are equal
        /// only when they are the same instance. Nulls, strings and values with no such properties
        /// (numbers) are compared whole with Object.Equals.
        /// </summary>
        private static bool ArePropertiesEqual<T>(T obj1, T obj2)
        {
            PropertyInfo[] props = typeof(T).GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToArray();
            if (obj1 == null || obj2 == null || obj1 is string || props.Length == 0)
            {
                return Object.Equals(obj1, obj2);
            }
            bool isEqual = true;
            foreach (PropertyInfo prop in props)
            {
                var v1 = prop.GetValue(obj1);
                var v2 = prop.GetValue(obj2);
                if (Object.Equals(v1, v2) == false)
                {
                    isEqual = false;
                    break;
                }
            }
            return isEqual;
        }
    }
}
