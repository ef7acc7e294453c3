/*
 * Maps enum values to and from the text of their DescriptionAttribute, and falls back to the
 * member name when there is no attribute.
 */
using System;
using System.ComponentModel;

namespace LanvaVo.Services
{
  public static class EnumExt
  {
    public static string GetDescription(this Enum value)
    {
      Type type = value.GetType();
      // A value that matches no named member gives a null name, and that null is returned.
      string name = Enum.GetName(type, value);
      if (name != null)
      {
        var field = type.GetField(name);
        if (field != null)
        {
          DescriptionAttribute da = System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
          if (da != null)
          {
            name = da.Description;
          }
        }
      }
      return name;
    }

    /// <summary>
    /// A member that has a description is matched only by its description, never by its name; if
    /// nothing matches, ArgumentException is thrown.
    /// </summary>
    public static object FromDescription(Type enumType, string description)
    {
      if (!enumType.IsEnum)
      {
        throw new InvalidOperationException();
      }
      foreach (var field in enumType.GetFields())
      {
        DescriptionAttribute da = System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
        if (da != null)
        {
          if (da.Description == description)
          {
            return field.GetValue(null);
          }
        }
        else
        {
          if (field.Name == description)
          {
            return field.GetValue(null);
          }
        }
      }
      throw new ArgumentException("Not found.", "description");
    }
  }
}
