using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace SolriDor.Common
{
	/// <summary>
	/// Class used to sort properties specified in a <see cref="PropertyGrid"/> 
	/// control. 
	/// </summary>
	/// <example>
	/// Example of using a <see cref="PropertyOrderAttribute"/> attribute with a <see cref="PropertySorter"/> 
	/// effects sorting properties explicitly.
	/// <code language="cs" title="Example of PropertySorter and PropertyOrderAttribute usage">
	///using System;
	///using System.Drawing.Design;
	///using System.Collections;
	///using System.ComponentModel;
	///
	///namespace PropertySortExample
	///{
	///    #region PropertySort Attribute
	///	/// &lt;summary&gt;
	///	/// Allows a developer to specify sorted properties
	///	/// using the PropertyOrderAttribute attribute.
	///	/// &lt;/summary&gt;
	///	[TypeConverter(typeof(PropertySorter))]
	///	public class Test
	///	{
	///		private int propA1_, propA2_, propB1_, propB2_;
	///
	///		[PropertyOrder(30)]
	///		public int PropertyA1 {
	///			get { return propA1_; }
	///			set { propA1_ = value; }
	///		}
	///
	///		[PropertyOrder(10)]
	///		public int PropertyA2 {
	///			get { return propA2_; }
	///			set { propA2_ = value; }
	///		}
	///
	///		[PropertyOrder(40)]
	///		public int PropertyB1 {
	///			get { return propB1_; }
	///			set { propB1_ = value; }
	///		}
	///
	///		[PropertyOrder(20)]
	///		public int PropertyB2 {
	///			get { return propB2_; }
	///			set { propB2_ = value; }
	///		}
	///	}
	///    #endregion
	///
	///	/// &lt;summary&gt;
	///	/// An application example.
	///	/// &lt;/summary&gt;
	///	public class Form1:System.Windows.Forms.Form
	///{
	///		private System.Windows.Forms.PropertyGrid propertyGrid1;
	///		
	///		public Form1()
	///		{
	///			InitializeComponent();
	///		}
	///
	///		/// &lt;summary&gt;
	///		/// The main entry point for the application.
	///		/// &lt;/summary&gt;
	///		[STAThread]
	///		static void Main() 
	///		{
	///			Application.Run(new Form1());
	///		}
	///		
	///		private void InitializeComponent()
	///		{
	///			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
	///			this.SuspendLayout();
	///			// 
	///			// propertyGrid1
	///			// 
	///			this.propertyGrid1.Location = new System.Drawing.Point(56, 32);
	///			this.propertyGrid1.Name = "propertyGrid1";
	///			this.propertyGrid1.TabIndex = 0;
	///			// 
	///			// Form1
	///			// 
	///			this.ClientSize = new System.Drawing.Size(292, 273);
	///			this.Controls.AddRange(new System.Windows.Forms.Control[] {
	///																		this.propertyGrid1});
	///			this.Name = "Form1";
	///			this.ResumeLayout(false);
	///			this.propertyGrid1.SelectedObject = new Test();
	///		}
	///	}
	///}
	/// </code>
	/// Note that the <b>PropertyOrderAttribute</b> <i>Order</i> 
	/// value determines the <see cref="PropertyGrid"/> order:
	/// <img src="Properties.PNG" />
	/// </example>
	public class PropertySorter : ExpandableObjectConverter
	{
		/// <summary>
		/// Indicates if this object supports properties
		/// </summary>
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		/// <summary>
		/// Returns the properties of the specified object sorted by their <see cref="PropertyOrderAttribute"/> order.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc;

			// Gets the properties for the object
			pdc = TypeDescriptor.GetProperties(value, attributes);

			// Create a array list to store descriptors order
			ArrayList orderedProperties = new ArrayList();

			// Iterate all the properties finding the PropertyOrderAttribute and verify if the
			//   name is set and add to the ArrayList a PropertyOrderPair
			foreach (PropertyDescriptor pd in pdc)
			{
				Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
				if (attribute != null)
				{
					PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
					orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
				}
				else
				{
					// If the attribute is not set, than use a default order 0
					orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));
				}

			}

			// Sort the order pair using the CompareTo implement at PropertyOrderPair
			orderedProperties.Sort();

			// Create a list of strings that store the properties names
			ArrayList propertyNames = new ArrayList();
			foreach (PropertyOrderPair pop in orderedProperties)
			{
				propertyNames.Add(pop.Name);
			}

			// Pass in the ordered list to the Sort method of the PropertyDescriptorCollection
			return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
		}
	}

	/// <summary>
	/// Attribute used to define property appearance sorted order in a 
	/// PropertyGrid control.
	/// </summary>
	/// <seealso cref="PropertySorter"/>
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyOrderAttribute : Attribute
	{
		/// <summary>
		/// PropertyOrderAttribute constructor.
		/// </summary>
		/// <param name="order">Ordered appearance identifier of the attributed property</param>
		public PropertyOrderAttribute(int order)
		{
			this._order = order;
		}
		/// <summary>
		/// Gets the ordered appearance identifier of the attributed property.
		/// </summary>
		public int Order
		{
			get { return _order; }
		}
		private int _order;
	}

	/// <summary>
	/// Used by the <see cref="PropertySorter"/> to sort <see cref="PropertyOrderAttribute"/> attributes.
	/// </summary>
	public class PropertyOrderPair : IComparable
	{
		/// <summary>
		/// PropertyOrderPair constructor.
		/// </summary>
		/// <param name="name">Property name</param>
		/// <param name="order">Property order value</param>
		public PropertyOrderPair(string name, int order)
		{
			this._order = order;
			this._name = name;
		}
		/// <summary>
		/// Gets the <see cref="PropertyOrderAttribute"/> property name.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
		/// <summary>
		/// Compares this pair with another by order value, then by property name.
		/// </summary>
		public int CompareTo(object obj)
		{
			int otherOrder = ((PropertyOrderPair)obj)._order;
			// If both values are same then check the name.
			if (otherOrder == _order)
			{
				string otherName = ((PropertyOrderPair)obj)._name;
				return string.Compare(_name, otherName);
			}
			else if (otherOrder > _order)
				return -1;

			return 1;
		}
		private int _order;
		private string _name;
	}
}
