/*
 * Reflection helpers. They create an object by class name from the executing assembly to get its
 * type, test for or fetch attributes on types and fields, and walk a type's base chain matching on
 * a name suffix.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace BradeNex.Framework.Annotation
{
    public static class UtilAnno
    {
        public static Type GetClassType(string classFullnmae)
        {
            // CreateInstance returns null when the name is not found in this assembly, and then
            // the GetType call below throws. The class also needs a public parameterless
            // constructor so that an instance can be made.
            object obj = System.Reflection.Assembly.GetExecutingAssembly().CreateInstance(classFullnmae);
            Type type = obj.GetType();
            obj = null;
            return type;
        }

        /// <summary>
        /// 判断类上是否有指定标注
        /// </summary>
        /// <param name="typeObj"></param>
        /// <param name="typeAnno"></param>
        /// <returns></returns>
        public static bool HasAnnotation(Type typeObj, Type typeAnno)
        {
            Object[] objAttribute = typeObj.GetCustomAttributes(false);
            foreach (Object obj in objAttribute)
            {
                // Matches on full type names rather than Type identity. Inherited attributes are
                // not checked, because GetCustomAttributes is called with false.
                if (obj.GetType().FullName == typeAnno.FullName)
                {
                    return true;
                }
            }
            return false;
        }

        public static Attribute GetAnnotation(Type t, Type tAnno)
        {
            // Returns the first attribute of the requested type, or null when the type has none.
            IEnumerable<Attribute> attrs = t.GetCustomAttributes(tAnno);
            foreach (Attribute attr in attrs)
            {
                return attr;
            }
            return null;
        }



        public static Attribute GetFieldAnnotation(FieldInfo fieldInfo)
        {
            // No attribute type is passed, so the result is whichever attribute comes first on the
            // field, and it need not be a FieldAnnotation.
            IEnumerable<Attribute> attrs = fieldInfo.GetCustomAttributes();
            foreach (Attribute attr in attrs)
            {
                return attr;
            }
            return null;
        }




        /// <summary>
        /// 判断当前类是否存在继承关系
        /// </summary>
        /// <param name="type"></param>
        /// <param name="baseClassName"></param>
        /// <returns></returns>
        public static bool IsExtendFrom(Type type, string baseClassName)
        {
            while (type != null)
            {
                // Matches on a suffix of the full name, so a baseClassName of "Entity" also
                // matches a type named "MyEntity". The type itself is checked before its
                // ancestors, and the walk ends after object.
                if (type.FullName.EndsWith(baseClassName))
                {
                    return true;
                }
                type = type.BaseType;
            }

            return false;
        }



    }
}
