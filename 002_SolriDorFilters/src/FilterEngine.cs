/*
 * Builds and runs an ordered list of image filters described in an XML configuration file. Each
 * constructor, and SetDefaultSequence, loads the file and selects Filter elements. It keeps those
 * whose first attribute is Name with the requested value and hands each one to CreateFilter, which
 * builds a filter object from that node. Because the same Name value is both matched against the
 * sequence and used as the filter type, a non-empty sequence selects filters of one type. Filters
 * are stored at index NumSequences, which then increments. ApplyAllFilters runs them in that
 * order. Exceptions are reported through the trace helper and not rethrown.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using SolriDor.Common;
using static SolriDor.Common.Rules;

namespace SolriDor.Filters
{
	public class FilterEngine : IEnumerable
	{
		string Configfilepath;
		/// <summary>
		/// Both the number of stored filters and the next free slot in FilterArray.
		/// </summary>
		uint numsequences = 0;
		/// <summary>
		/// The setter is public, so callers can also move the slot at which the next filter is
		/// written.
		/// </summary>
		public uint NumSequences
		{
			get{
				return numsequences;
			}
			set{
				numsequences = value;
			}
		}
		/// <summary>
		/// Fixed capacity of ten. An eleventh filter makes SetValue throw, CreateFilter catches and
		/// traces that, and the extra filter is dropped.
		/// </summary>
		Array FilterArray = Array.CreateInstance(typeof(BaseFilter),10);

		public FilterEngine()
		{
			NumSequences = 0;
		}

		/// <summary>
		/// configfilepath is kept so SetDefaultSequence can reload the same file later.
		/// </summary>
		public FilterEngine(string configfilepath, string sequence)
		{

			NumSequences = 0;
			Configfilepath = configfilepath;
			// Open file
			
			try
			{
				// first go to config file and see how many filters we have
				// break it into array

				// clear out the array
				Array.Clear( FilterArray, 0, FilterArray.Length  );

				
				
			   string name;

               // use the xml manager to create the document
               XmlDocument xdoc = XmlManager.CreateXmlDocument();
               
			   
			   //loads xdoc with configfilepath as the xml doc

               xdoc = Utilities.LoadXmlFromFile(configfilepath);
			   
			   // get initial nodelist by using expression we want
			   if (xdoc != null) 
				{
					// Only Filter elements directly under the Configuration root are considered.
					string configName = "/Configuration/Filter";
					// returns list of nodes which is same as number of sequence name "whatever"
					XmlNodeList nodes = xdoc.SelectNodes( configName );
					// create nodereader from each node and create filter for sepatet nodes that have same name as sequence

					foreach ( XmlNode thenode	 in nodes )
					{
						// get each node in xml search
						XmlNodeReader reader = new XmlNodeReader(thenode);
						// MoveToContent puts the reader on the element and MoveToFirstAttribute on
						// its first attribute, so Name must be the first attribute for the node to
						// be used.
						reader.MoveToContent();
						reader.MoveToFirstAttribute();
						if (reader.Name == "Name")
						{
							name = reader.Value;
							if (name == sequence)
							{
								// CreateFilter receives the reader still positioned on the Name
								// attribute.
								CreateFilter(reader, FilterArray); 
							}
						}
					}
				  
				}

			}
			catch (Exception e)
			{
				// A load or parse failure is traced, and filters created before it stay in the
				// array.
				MelraviaTrace.TraceError("FilterEngine exception: " + e.Message.ToString() );
			}

		}

		/// <summary>
		/// Works like the constructor above, except that the caller supplies the XPath query. An
		/// empty sequence takes every matched node whose first attribute is Name.
		/// </summary>
		public FilterEngine( string configfilepath, string queryPath, string sequence)
        {
            NumSequences = 0;
            Configfilepath = configfilepath;
            // Open file

            try
            {
                // first go to config file and see how many filters we have
                // break it into array

                // clear out the array
                Array.Clear(FilterArray, 0, FilterArray.Length);



                string name;

                // use the xml manager to create the document
                XmlDocument xdoc = XmlManager.CreateXmlDocument();


                //loads xdoc with configfilepath as the xml doc

                xdoc = Utilities.LoadXmlFromFile(configfilepath);
                {
                    // queryPath can select any elements, but each still needs Name as its first
                    // attribute.
                    XmlNodeList nodes = xdoc.SelectNodes(queryPath);
                    // create nodereader from each node and create filter for sepatet nodes that have same name as sequence

                    foreach (XmlNode thenode in nodes)
                    {
                        // get each node in xml search
                        XmlNodeReader reader = new XmlNodeReader(thenode);
                        reader.MoveToContent();
                        reader.MoveToFirstAttribute();
                        if (reader.Name == "Name")
                        {
                            name = reader.Value;
                            if (name == sequence || sequence == "")
                            {
                                CreateFilter(reader, FilterArray);
                            }
                        }
                    }

                }

            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("FilterEngine exception: " + e.Message);
            }

        }


		/// <summary>
		/// Apply all the filters to the given image 
		/// </summary>
		/// 
		public void ApplyAllFilters( PFImage image )
		{

			try{
				// Filters run in slot order, all on the same PFImage object.
				for (int i = 0; i < FilterArray.Length; i++)
				{
					if ( FilterArray.GetValue(i) != null)
					{
						BaseFilter base1 = (BaseFilter) FilterArray.GetValue(i);
						
						base1.ApplyFilter( image );
					}
				}
					
			}
			catch (Exception e)
			{

				// An exception stops the remaining filters; the image keeps whatever changes were
				// made before it.
				MelraviaTrace.TraceError("FilterEngine ApplyAllFilters exception: " + e.Message.ToString() );
			}
		}

		/// <summary>
		/// enumerator for the filter array
		/// </summary>
		public IEnumerator GetEnumerator() 
		{
			
			// Yields only filled slots, in slot order.
			for (int i = 0; i < this.FilterArray.Length; i++)
			{
				if ( FilterArray.GetValue(i) != null)
				{
				  yield return FilterArray.GetValue(i);
				}
			}
		}

		/// <summary>
		/// Rebuilds the list for another sequence from the path stored by a path-taking
		/// constructor. The array and counter are reset first, so the old filters are gone even if
		/// loading then fails.
		/// </summary>
		public void SetDefaultSequence(string sequence)
		{
			try
			{
				Array.Clear(FilterArray,0, FilterArray.Length);
				NumSequences = 0;
				                 string name;
                // use the xml manager to create the document
                XmlDocument xdoc = XmlManager.CreateXmlDocument();
                xdoc = Utilities.LoadXmlFromFile(Configfilepath);
				// create nodereader from each node and create filter for sepatet nodes that have same name as sequence
				string configName = "/Configuration/Filter";
                    // returns list of nodes which is same as number of sequence name "whatever"
                    XmlNodeList nodes = xdoc.SelectNodes( configName );
                    // create nodereader from each node and create filter for sepatet nodes that have same name as sequence

                    foreach ( XmlNode thenode in nodes )
                    {
                        // get each node in xml search
                        XmlNodeReader reader = new XmlNodeReader(thenode);
                        reader.MoveToContent();
                        reader.MoveToFirstAttribute();
                        if (reader.Name == "Name")
                        {
                            name = reader.Value;
                            if (name == sequence)
                            {
                                CreateFilter(reader, FilterArray);
                            }
                        }
                    }

			}
			catch (Exception e)
			{
				MelraviaTrace.TraceError("FilterEngine exception: " + e.Message.ToString() );
			}

			
		}
		/// <summary>
		/// The reader must sit on a node whose first attribute is Name and which has at least one
		/// more attribute. The Name value picks the filter class, the constructor reads its
		/// parameters from the same reader, and the filter is stored at NumSequences. An element
		/// with only a Name attribute, or with an unknown name, adds nothing.
		/// </summary>
		public void CreateFilter(XmlNodeReader reader, Array filterarray)
		{
			BaseFilter filter = null;
			// Requiring more than one attribute skips elements that carry only a Name.
			if (reader.AttributeCount > 1)
			{
				reader.MoveToFirstAttribute();
				if (reader.Name == "Name")
				{
					try
					{
						// Matching is case-sensitive on the exact Name value; the CLAHE case uses
						// ClaheFilter.XmlFilterName.
						switch( reader.Value )
						{
							case "HistogramStretch": //declare histogram stretch
								// Each filter constructor receives the reader positioned on Name
								// and may move it; the Read at the end continues from wherever it
								// was left.
								filter = new HistogramStretchFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue(filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: HistogramStrecth initialization failed");
								break;

							case "Median": //declaring median filter
								filter = new MedianFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Median initialization failed");
								break;

							case "UnsharpMask": //declaring unsharpmask filter
								filter = new UnsharpMaskFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: UnsharpMask initialization failed");
								break;

							case "Gamma": //declaring gamma filter
								filter = new GammaCorrectionFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: gamma initialization failed");
								break;

							case "IntensityFilter": //declaring intensity filter
								filter = new IntensityFilter( reader, true );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: intensity initialization failed");
								break;
							case "Brightness": //declaring brightness filter
								filter = new BrightnessAdjustmentFilter( reader ); 
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: brightness initialization failed");
								break;
							case "Contrast": //declaring contrast filter
								filter = new ContrastAdjustmentFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: contrast initialization failed");
								break;
							case "SpineComp": //declaring spine compression filter
								filter = new SpineCompFilter( reader ); 
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: contrast initialization failed");
								break;
							case ClaheFilter.XmlFilterName: //declaring clahe filter
								filter = new ClaheFilter( reader ); 
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: CLAHE initialization failed");
								break;
							case "Sharpen":
								filter = new SolriDor.Filters.SharpenFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Sharpen filter initialization failed");
								break;
							case "DSharpen":
								filter = new SolriDor.Filters.DexelaFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: DSharpen filter initialization failed");
								break;
							case "Denoise":
								filter = new SolriDor.Filters.DenoiseFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Denoise filter initialization failed");
								break;
							case "MFilter":
								filter = new MFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Median filter initialization failed");
								break;
							case "TestFilter":
								filter = new SolriDor.Filters.TestFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Test filter initialization failed");
								break;
							case "SGFilter":
								filter = new SolriDor.Filters.SGFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: SG filter initialization failed");
								break;
							case "SoftClip":
								filter = new SoftClip( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Softclip filter initialization failed");
								break;
							case "TSFilter":
								filter = new SolriDor.Filters.ToneScaleFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Tone scale filter initialization failed");
								break;
							case "ResampleFilter":
								filter = new ResampleFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: Resample filter initialization failed");
								break;
							case "MFRFilter":
								filter = new SolriDor.Filters.MFRFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: MFR filter initialization failed");
								break;
							case "CMask":
								filter = new SolriDor.Filters.CMask( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: CMask filter initialization failed");
								break;
							case "BMask":
								filter = new SolriDor.Filters.BMask( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: BMask filter initialization failed");
								break;
							case "MFPFilter":
								filter = new MFPFilter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: MFP filter initialization failed");
								break;
							case "MFP5Filter":
								filter = new MFP5Filter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: MFP5 filter initialization failed");
								break;
							case "MFP57Filter":
								filter = new MFP57Filter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: MFP57 filter initialization failed");
								break;
							case "MFP59Filter":
								filter = new MFP59Filter( reader );
								if (filter != null)
								{
									filterarray.SetValue( filter, NumSequences++);
								}
								else
									MelraviaTrace.TraceError("CreateFilter: MFP57 filter initialization failed");
								break;
							default:
								// Unknown names are traced and skipped.
								MelraviaTrace.TraceError("CreateFilter: unknown filter parsed" +reader.Value );
								break;
						}
					}
					catch (Exception e)
					{
						// A constructor or SetValue exception lands here, so one bad entry is
						// skipped and the Read below still runs.
						MelraviaTrace.TraceError("CreateFilter: filter array initialization" + e.Message);
					}
				}
			}

			// The reader then moves to the next node in the element's subtree and the method calls
			// itself. This means nested child elements whose first of several attributes is Name
			// also become filters. The recursion ends when Read returns false. The recursive call
			// writes to the FilterArray field, which every caller here passes anyway.
			if (reader.Read())
			{
				CreateFilter( reader, FilterArray) ;
			}
		}
  
	}
}
