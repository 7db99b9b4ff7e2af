/*
 * Models attribute definitions, and the attribute subclass, as text entities that carry a tag, a
 * value and a flag byte whose lowest bit marks the entity as invisible. The base class writes Tag
 * through the Text setter, while the attribute subclass writes Value through it instead. During
 * iteration ProcessEntity2 decides whether to skip the entity or to push the value into the
 * displayed text and reload it, and then hands off to base processing. A set changing marker
 * suppresses exactly one pass.
 */
using System;
using CADImport.TablesModule;

namespace CADImport {
	[System.Serializable]
	public class CADAttdef : CADText {
		private bool changing = false;			//	Changing Attdef's value
		protected string valueText;				//	Value of Attdef
		protected string tagText = string.Empty;	//	Tag of Attdef
		private byte flags;					//	Attdef flags, bit 1 - invisible
			public override void Dispose() {
				valueText = null;
				tagText = null;
				base.Dispose();
			}
			
			public override void AssignEntity(CADEntity source) {
				base.AssignEntity(source);
				if (source is CADAttdef) {
					CADAttdef ne = source as CADAttdef;
					changing = ne.changing;
					tagText = ne.tagText;
					flags = ne.flags;
				}
			}

			public CADAttdef()
				: base() {
					changing = false;
				}

			public override EntityType EntType {
				get { return CADImport.EntityType.Attdef; }
			}
			public virtual string Value {
				get { return valueText; }
				set { valueText = value; }
			}
			public virtual string Tag {
				get { return tagText; }
				// The tag goes through the Text setter first, so tagText holds whatever Text
				// stores rather than the raw argument.
				set { Text = value; tagText = Text; }
			}
			public byte Flags {
				get { return flags; }
				set { flags = value; }
			}
			internal bool NotApepear {
				get { return !((flags & 1) == 0); }
				// Mask 254 clears bit 0, and the bool then sets it, leaving the other bits alone;
				// for example 0x06 set to true becomes 0x07, and 0x07 set to false becomes 0x06.
				set { flags = (byte)((flags & 254) | Convert.ToInt32(value)); }
				}

			internal bool HasChanging {
				get { return changing; }
				set { changing = value; }
			}

			public override string EntName {
				// Removes the namespace-qualified prefix from the runtime type name, so an
				// instance of CADImport.CADAttrib reports "Attrib".
				get { return GetType().ToString().Replace("CADImport.CAD", string.Empty); }
			}

			internal override void ProcessEntity2(CADConverter converter, CADEntityProc convProc, CADEntityProc proc) {
				// This is an exact type check: only a plain attribute definition takes this
				// branch, and subclasses such as CADAttrib take the else branch.
				if (GetType().Equals(typeof(CADAttdef))) {

					if (converter.Params.insert != null) {		//current entity belong insert
						// Inside an insert, a definition with no flags, or with the invisible bit
						// set, is not processed from here.
						if (flags == 0 || NotApepear)
							return; //because attrib found in Insert 
					}

					// A set changing marker is consumed: this pass is skipped and the marker
					// cleared, so the next pass proceeds.
					if (changing) {
						changing = false;
						return;
					}
					// The value is copied into the displayed text, and the entity reloaded, only
					// when the two differ, so an unchanged value causes no reload.
					if (converter.Params.insert != null && TextContent != valueText) {
						TextContent = valueText;
						converter.Loads(this);
					}
				} else {
					if (NotApepear) {
						return;//because attrib found in Insert 
					}
				}
				base.ProcessEntity(converter, convProc, proc);
			}
		}


	[System.Serializable]
	public class CADAttrib : CADAttdef {
		public CADAttrib()
			: base() {
		}

		public override EntityType EntType {
			get { return CADImport.EntityType.Attrib; }
		}

		public override string Value {
			get { return base.Value; }
			// This reverses the base class: here Value goes through the Text setter, and the Tag
			// setter below writes only the field.
			set { Text = value; valueText = Text; }
		}

		public override string Tag {
			get { return base.Tag; }
			set { tagText = value; }
		}
	}
}
