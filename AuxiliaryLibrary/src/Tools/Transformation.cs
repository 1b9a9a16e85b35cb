namespace AuxiliaryLibrary.Tools
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Text;

	public static class Transformation
	{
		public const int SIZE_SINGLE = 4;

		private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Deep copy through serialization. An ICloneableEx object has Cloning set while it is copied.</summary>
		public static T Clone<T>(T Obj)
		{
			if (Obj == null)
				return Obj;
			ICloneableEx cloneable = Obj as ICloneableEx;
			if (cloneable != null)
				cloneable.Cloning = true;
			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(stream, Obj);
					stream.Position = 0;
					return (T)formatter.Deserialize(stream);
				}
			}
			finally
			{
				if (cloneable != null)
					cloneable.Cloning = false;
			}
		}

		/// <summary>
		/// Creates a T (usually a class derived from the source's class) and copies into it every
		/// field of the source that T also has.
		/// </summary>
		public static T Merge<T>(object Source)
		{
			T target;
			try
			{
				target = (T)Activator.CreateInstance(typeof(T), true);
			}
			catch (MissingMethodException)
			{
				target = (T)FormatterServices.GetUninitializedObject(typeof(T));
			}
			return Merge<T>(Source, target);
		}

		/// <summary>Copies into the target every field of the source that the target has (same name, assignable type).</summary>
		public static T Merge<T>(object Source, T Target)
		{
			if (Source == null || Target == null)
				return Target;
			Dictionary<string, FieldInfo> byDeclaration = new Dictionary<string, FieldInfo>();
			Dictionary<string, FieldInfo> byName = new Dictionary<string, FieldInfo>();
			for (Type type = Target.GetType(); type != null && type != typeof(object); type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(InstanceFields))
				{
					byDeclaration[type.FullName + "." + field.Name] = field;
					if (!byName.ContainsKey(field.Name))
						byName[field.Name] = field;
				}
			for (Type type = Source.GetType(); type != null && type != typeof(object); type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(InstanceFields))
				{
					FieldInfo targetField;
					if (!byDeclaration.TryGetValue(type.FullName + "." + field.Name, out targetField) && !byName.TryGetValue(field.Name, out targetField))
						continue;
					if (targetField.IsInitOnly && targetField.DeclaringType != field.DeclaringType)
						continue;
					if (targetField.FieldType.IsAssignableFrom(field.FieldType))
						targetField.SetValue(Target, field.GetValue(Source));
				}
			return Target;
		}

		public static string ByteArrayToHexString(byte[] Data)
		{
			if (Data == null)
				return string.Empty;
			StringBuilder builder = new StringBuilder(Data.Length * 2);
			foreach (byte b in Data)
				builder.Append(b.ToString("X2"));
			return builder.ToString();
		}

		public static byte[] HexStringToByteArray(string Hex)
		{
			Hex = Hex.Replace(" ", "");
			if (Hex.Length % 2 != 0)
				throw new FormatException("Odd number of hex digits");
			byte[] data = new byte[Hex.Length / 2];
			for (int i = 0; i < data.Length; i++)
				data[i] = Convert.ToByte(Hex.Substring(i * 2, 2), 16);
			return data;
		}

		/// <summary>Writes the float as 4 little-endian bytes at Index and moves Index past them.</summary>
		public static void ConvertSingleToBytes(ref byte[] Buffer, ref int Index, float Value)
		{
			byte[] bytes = BitConverter.GetBytes(Value);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			Array.Copy(bytes, 0, Buffer, Index, SIZE_SINGLE);
			Index += SIZE_SINGLE;
		}

		/// <summary>The version string "major.minor.build.revision" of a version code (one byte each, major highest).</summary>
		public static string GetDataSuiteVersion(uint Code)
		{
			return string.Format("{0}.{1}.{2}.{3}", (Code >> 24) & 0xFF, (Code >> 16) & 0xFF, (Code >> 8) & 0xFF, Code & 0xFF);
		}

		/// <summary>The version code of a version string (missing parts count 0); Normalized is the string it stands for.</summary>
		public static uint GetDataSuiteVersionCode(string Version, out string Normalized)
		{
			uint code = 0;
			string[] parts = (Version ?? string.Empty).Split('.');
			for (int i = 0; i < 4; i++)
			{
				uint part;
				if (i < parts.Length && uint.TryParse(parts[i].Trim(), out part))
					code |= Math.Min(part, 255u) << (24 - 8 * i);
			}
			Normalized = GetDataSuiteVersion(code);
			return code;
		}
	}
}
