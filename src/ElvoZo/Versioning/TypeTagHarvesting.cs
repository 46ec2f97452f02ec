using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using QuariLia;

namespace ElvoZo.Versioning
{
    public static class TypeTagHarvesting
    {
        public static string PropertyNamesFromList(List<PropertyInfo> listOfPropertyInfo)
        {
            return String.Join(", ", listOfPropertyInfo.Select(info => info.Name));
        }

        /// <summary>
        /// Using this instead of a generic 'TType attribute' allows us to use a completely different assembly's version
        /// of the tag class in the tag search.
        /// You can even do a search using two different file folders of versioning information.
        /// </summary>
        /// <typeparam name="TOtherType"></typeparam>
        /// <param name="sysType"></param>
        /// <returns></returns>
        public static bool HackTypeMatchesOtherByNameOnly<TOtherType>(Type sysType)
        {
            // Only the simple name is compared, so attributes from another assembly match when
            // their name is the same.
            return sysType.Name == typeof(TOtherType).Name;
        }

        /// <summary>
        /// Using this instead of a generic 'TType attribute' allows us to use a completely different assembly's version
        /// of the tag class in the tag search.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="customAttributes"></param>
        /// <returns></returns>
        public static bool CustomAttributesInclude<T>(IEnumerable<CustomAttributeData> customAttributes)
        {
            return customAttributes.Any((ca) => HackTypeMatchesOtherByNameOnly<T>(ca.AttributeType));
        }

        public static bool WherePropertyIsTheTypeTag(PropertyInfo prop)
        {
            return CustomAttributesInclude<ZALSATRATypeTagAttribute>(prop.CustomAttributes);
        }

        public static PropertyInfo? PossibleZALSATRATypeTagPropertyFromType(Type t)
        {
            // All the interfaces that this class claims to implement.
            var propsFromAllInterfaces = t.GetInterfaces().SelectMany((iface) => iface.GetRuntimeProperties());

            // Properties declared on the type and on all of its interfaces are combined, so a tag
            // that appears on both counts twice and throws.
            List<PropertyInfo> lpi = t
                .GetRuntimeProperties()
                .Concat(propsFromAllInterfaces)
                .Where(WherePropertyIsTheTypeTag)
                .ToList();

            // No result at all?
            if (lpi.Count == 0)
                return null;

            if (lpi.Count == 1)
                return lpi.First();

            throw new Exception("Type '" + CSharpTypeNameFormatter.FormatTypeName(t) + "' has multiple tags defined on the following properties: " + TypeTagHarvesting.PropertyNamesFromList(lpi));
        }
    }
}
