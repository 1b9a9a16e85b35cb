namespace SoftwareSpace
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>The company a suite is sold under, with the names its strings replace.</summary>
	public class OEM
	{
		public OEM(string Name)
		{
			this.Name = Name;
			Replacements = new Dictionary<string, string>();
		}

		public string Name { get; private set; }

		/// <summary>Text replaced in every string shown to the user (original name, OEM name).</summary>
		public Dictionary<string, string> Replacements { get; private set; }
	}

	public class Product
	{
		public Product(string Name, string FullName)
		{
			this.Name = Name;
			this.FullName = FullName;
		}

		public string Name { get; private set; }

		public string FullName { get; private set; }
	}

	/// <summary>A product of an OEM and the licensed modules it is made of.</summary>
	public class SoftwareSuite : IEnumerable<Software>
	{
		private readonly List<Software> Modules = new List<Software>();

		public SoftwareSuite(OEM OEM, Product Product, params Software[] Modules)
		{
			this.OEM = OEM;
			this.Product = Product;
			foreach (Software module in Modules)
			{
				module.Suite = this;
				this.Modules.Add(module);
			}
		}

		public OEM OEM { get; private set; }

		public Product Product { get; private set; }

		/// <summary>The module with the product id, or null.</summary>
		public Software Get(byte ProductID)
		{
			return Modules.Find(module => module.ProductID == ProductID);
		}

		public void Remove(Software Module)
		{
			Modules.Remove(Module);
		}

		public IEnumerator<Software> GetEnumerator()
		{
			return Modules.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
