/*
 * Turns debug events into compact byte records. Serialize writes a tag for the concrete event
 * type, then calls the subclass's SerializeFields, which appends its fields through the
 * SerializeField overloads at the running byteCount offset. The first time a type is serialized,
 * its tag is the full class name. Every later record of that type carries a decimal number from
 * the shared static table instead, so a later record can only be mapped back to its type through
 * the earlier record that carried the full name. All instances share one static 1024-byte work
 * buffer, and each record is copied out of it at its final length.
 */
using System;
using System.Collections;
using System.Text;

namespace System.Diagnostics
{
	/// <summary>
	/// Base of every event here; subclasses supply only SerializeFields and ToString. Clock, Note
	/// and Depth are kept on each event, but neither Serialize nor the overrides below write them,
	/// so they never reach the byte record.
	/// </summary>
	abstract class WinformsDebugEvent
	{
		private string note = "";
		private long clock;
		private int depth;
		
		public long Clock
		{
			set { clock = value; }
			get { return clock; }
		}

		public string Note
		{
			set { note = value; }
			get { return note; }
		}
		
		public int Depth
		{
			set { depth = value; }
			get { return depth; }
		}

		/// <summary>
		/// Shared by all instances: each Serialize call writes from offset 0, so a record must be
		/// copied out before the next Serialize reuses the buffer.
		/// </summary>
		private static byte [] bytesToWrite = new byte [1024];
		/// <summary>
		/// Next number to hand out as a type tag; it grows by one per distinct class name, so the
		/// first type seen gets "0" and the second gets "1".
		/// </summary>
		private static int nextIntName = 0;
		
		/// <summary>
		/// Maps a class name to its number string; once a name is present, Serialize writes the
		/// number in place of the name.
		/// </summary>
		private static Hashtable classNameIntName = new Hashtable();

		public byte[] Serialize()
		{
			int byteCount = 0;
			string className = this.GetType().Name;
			// The first call for a type keeps the full name as the tag and only records a number
			// for it; later calls swap in that number. Example: the first DebugEventGotFocus
			// record is 1 + 18 + 4 = 23 bytes, and if it was the fourth type seen, later ones
			// carry the tag "3" and take 1 + 1 + 4 = 6 bytes.
			if(classNameIntName.Contains(className))
			{
				className = (string) classNameIntName[className];
			}
			else
			{
				classNameIntName[className] = nextIntName.ToString();
				nextIntName++;
			}
			
			byte [] classNameBytes = System.Text.Encoding.ASCII.GetBytes(className);
			// The tag length goes into the single byte at offset 0, so tags over 254 bytes throw
			// before anything is written.
			if(classNameBytes.Length > 254)
			{
				throw new System.Exception("Class name too long for winforms debugger to handle, fix");
			}
			// Layout: one length byte, then the tag bytes starting at offset 1.
			bytesToWrite[0] = (byte) classNameBytes.Length;
			byteCount ++;
			classNameBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += classNameBytes.Length;


			// Subclass fields follow directly after the tag, and byteCount comes back as the total
			// record length.
			SerializeFields(bytesToWrite, ref byteCount);
			// trim bytestowrite to byte count
			byte [] bytesOut = new byte [byteCount];
			// Copying out gives the caller its own array, since bytesToWrite is overwritten by the
			// next Serialize.
			Array.Copy(bytesToWrite, 0, bytesOut, 0, byteCount);
			return bytesOut;
		}

		/// <summary>
		/// Each overload writes at byteCount and advances it by the size written, so the calls must
		/// run in the record's field order.
		/// </summary>
		protected void SerializeField(byte value, byte[] bytesToWrite, ref int byteCount)
		{
			bytesToWrite[byteCount++] = value;
		}

		/// <summary>
		/// The fixed-size overloads all copy BitConverter bytes in the machine's byte order: Int16
		/// and char take 2 bytes, Int32 and float take 4, Int64 and double take 8, and bool takes
		/// 1.
		/// </summary>
		protected void SerializeField(Int16 value, byte[] bytesToWrite, ref int byteCount)
		{
			byte [] fieldBytes = System.BitConverter.GetBytes(value);
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}

		protected void SerializeField(Int32 value, byte[] bytesToWrite, ref int byteCount)
		{
			byte [] fieldBytes = System.BitConverter.GetBytes(value);
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}

		protected void SerializeField(Int64 value, byte[] bytesToWrite, ref int byteCount)
		{
			byte [] fieldBytes = System.BitConverter.GetBytes(value);
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}

		protected void SerializeField(char value, byte[] bytesToWrite, ref int byteCount)
		{
			byte [] fieldBytes = System.BitConverter.GetBytes(value);
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}

		protected void SerializeField(bool value, byte[] bytesToWrite, ref int byteCount)
		{
			byte [] fieldBytes = System.BitConverter.GetBytes(value);
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}

		protected void SerializeField(float value, byte[] bytesToWrite, ref int byteCount)
		{
			byte [] fieldBytes = System.BitConverter.GetBytes(value);
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}


		protected void SerializeField(double value, byte[] bytesToWrite, ref int byteCount)
		{
			byte [] fieldBytes = System.BitConverter.GetBytes(value);
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}


		/// <summary>
		/// Strings are written as a length byte plus ASCII bytes; under Encoding.ASCII, characters
		/// outside ASCII become '?'.
		/// </summary>
		protected void SerializeField(string value, byte[] bytesToWrite, ref int byteCount)
		{
			// Null and empty both produce a single zero length byte, so the record does not tell
			// them apart.
			if(value == null || value.Length == 0)
			{
				bytesToWrite[byteCount++] = 0;
				return;
			}
			byte [] fieldBytes = System.Text.Encoding.ASCII.GetBytes(value);
			// The length must fit in one byte, so at most 255 ASCII bytes are allowed. A longer
			// string throws ArgumentException after any earlier fields have already gone into the
			// shared buffer.
			if(fieldBytes.Length > 255)
			{
				throw new ArgumentException("String too long for winforms debugging.");
			}
			bytesToWrite[byteCount++] = (byte) fieldBytes.Length;
			fieldBytes.CopyTo(bytesToWrite, byteCount);
			byteCount += fieldBytes.Length;
		}

		/// <summary>
		/// Overrides append their own fields via SerializeField, and the order of those calls is
		/// the byte layout.
		/// </summary>
		protected abstract void SerializeFields(byte[] bytesToWrite, ref int byteCount);
	}

	class DebugCreated : WinformsDebugEvent
	{
		public int handle;
		public int parentHandle;
		public int x;
		public int y;
		public int width;
		public int height;
		public bool visible;
		public string controlType;

		public DebugCreated()
		{
		}

		public DebugCreated(int handle, int parentHandle, string controlType, int x, int y, int width, int height, bool visible)
		{
			this.handle = handle;
			this.parentHandle = parentHandle;
			this.controlType = controlType;
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
			this.visible = visible;
		}

		/// <summary>
		/// Fields go out in alphabetical order of their names, not in constructor order. Example: a
		/// first record with controlType "Button" takes 1 + 12 tag bytes, 7 string bytes, six
		/// 4-byte ints and a 1-byte bool, 45 bytes in all.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.controlType, bytesToWrite, ref byteCount);
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.height, bytesToWrite, ref byteCount);
			SerializeField(this.parentHandle, bytesToWrite, ref byteCount);
			SerializeField(this.visible, bytesToWrite, ref byteCount);
			SerializeField(this.width, bytesToWrite, ref byteCount);
			SerializeField(this.x, bytesToWrite, ref byteCount);
			SerializeField(this.y, bytesToWrite, ref byteCount);
		}

		public override string ToString()
		{
			return "Control created: " + controlType;
		}
	}
	
	class DebugHandleChanged : WinformsDebugEvent
	{
		public int handle;
		public int newHandle;
		
		public DebugHandleChanged()
		{
		}
		
		public DebugHandleChanged(int handle, int newHandle)
		{
			this.handle = handle;
			this.newHandle = newHandle;
		}
		
		/// <summary>
		/// The old handle goes first, then the new one, 4 bytes each, for an 8-byte body.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.newHandle, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Control Handle Changed";
		}
	}
	
	class DebugHandleAssigned : WinformsDebugEvent
	{
		public int handle;
		public int realHandle;
		
		public DebugHandleAssigned()
		{
		}
		
		public DebugHandleAssigned(int handle, int realHandle)
		{
			this.handle = handle;
			this.realHandle = realHandle;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.realHandle, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Control Handle Assigned";
		}
	}

	class DebugEventGotFocus : WinformsDebugEvent
	{
		public int handle;

		public DebugEventGotFocus()
		{
		}
		
		public DebugEventGotFocus(int handle)
		{
			this.handle = handle;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Got Focus";
		}
	}

	class DebugEventLostFocus : WinformsDebugEvent
	{
		public int handle;

		public DebugEventLostFocus()
		{
		}

		public DebugEventLostFocus(int handle)
		{
			this.handle = handle;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Lost Focus";
		}
	}

	class DebugParentChanged : WinformsDebugEvent
	{
		public int handle;
		public int parentHandle;

		public DebugParentChanged()
		{
		}
		
		public DebugParentChanged(int handle, int parentHandle)
		{
			this.parentHandle = parentHandle;
			this.handle = handle;
		}
		
		/// <summary>
		/// This has the same 8-byte body shape as the handle events: handle, then parentHandle.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.parentHandle, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Control Parent Changed";
		}
	}

	class DebugDispose : WinformsDebugEvent
	{
		public int handle;
		
		public DebugDispose()
		{
		}
		
		public DebugDispose(int handle)
		{
			this.handle = handle;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Disposing Control";
		}
	}

	
	class DebugVisibilityChanged : WinformsDebugEvent
	{
		public bool visibility;
		public int handle;

		public DebugVisibilityChanged()
		{
		}
		
		public DebugVisibilityChanged(int handle, bool visibility)
		{
			this.visibility = visibility;
			this.handle = handle;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			// The body is a 4-byte handle followed by a 1-byte flag.
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.visibility, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			if(visibility)
			{
				return "Control made Visible";
			}
			else
			{
				return "Control made Invisible";
			}
		}
	}


	class DebugDimensionsChanged : WinformsDebugEvent
	{
		public int x;
		public int y;
		public int width;
		public int height;
		public int handle;

		public DebugDimensionsChanged()
		{
		}
	
		public DebugDimensionsChanged(int handle, int x, int y, int width, int height)
		{
			this.handle = handle;
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
		
		/// <summary>
		/// The order is handle, height, width, x, y, which is alphabetical, unlike the constructor
		/// and ToString, which use x, y, width, height.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.height, bytesToWrite, ref byteCount);
			SerializeField(this.width, bytesToWrite, ref byteCount);
			SerializeField(this.x, bytesToWrite, ref byteCount);
			SerializeField(this.y, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			// Example: x=10, y=20, width=100 and height=50 give "Control Dimensions Changed
			// (10,20,100,50)".
			return "Control Dimensions Changed ("+x+ "," + y + "," + width + "," + height + ")";
		}
	}

	class DebugInitializeDriver : WinformsDebugEvent
	{
		public int width;
		public int height;

		public DebugInitializeDriver()
		{
		}

		public DebugInitializeDriver(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			// Height is written before width.
			SerializeField(this.height, bytesToWrite, ref byteCount);
			SerializeField(this.width, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Driver initialized";
		}
	}

	class DebugPostMessage : WinformsDebugEvent
	{
		public string message;
		public int handle;
		public int lParam;
		public int wParam;

		public DebugPostMessage()
		{
		}

		public DebugPostMessage(string message, int handle, int lParam, int wParam)
		{
			this.lParam = lParam;
			this.wParam = wParam;
			this.message = message;
			this.handle = handle;
		}
		
		/// <summary>
		/// message is the only variable-length field and sits third, so handle and lParam have
		/// fixed offsets while wParam's offset depends on the message length.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.lParam, bytesToWrite, ref byteCount);
			SerializeField(this.message, bytesToWrite, ref byteCount);
			SerializeField(this.wParam, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Posted Message";
		}
	}

	class DebugDequeueMessage : WinformsDebugEvent
	{
		public DebugDequeueMessage()
		{
		}
		
		/// <summary>
		/// With no fields, the record is just the type tag.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
		}
		
		public override string ToString()
		{
			return "Dequeued Message";
		}
	}

	class DebugEvent : WinformsDebugEvent
	{
		public int handle;
		public string eventName;
		public string eventProperties;

		public DebugEvent()
		{
		}
		
		public DebugEvent(int handle, string eventName, string eventProperties)
		{
			this.handle = handle;
			this.eventName = eventName;
			this.eventProperties = eventProperties;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			// Both strings come before the handle, so the handle's offset shifts with their
			// lengths.
			SerializeField(this.eventName, bytesToWrite, ref byteCount);
			SerializeField(this.eventProperties, bytesToWrite, ref byteCount);
			SerializeField(this.handle, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Event: " + this.eventName;
		}
	}


	class DebugMethodCall : WinformsDebugEvent
	{
		public string methodName;

		public DebugMethodCall()
		{
		}
		
		public DebugMethodCall(string methodName)
		{
			this.methodName = methodName;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			SerializeField(this.methodName, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Method call: " + methodName;
		}
	}

	class DebugMethodExit : WinformsDebugEvent
	{
		public DebugMethodExit()
		{
		}
		
		/// <summary>
		/// With no fields, the record is just the type tag.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
		}
		
		public override string ToString()
		{
			return "Method exit";
		}
	}
	
	class DebugMessage: WinformsDebugEvent
	{
		public string where;
		public string message;
		
		public DebugMessage()
		{
		}
		
		public DebugMessage(string where, string message)
		{
			this.message = message;
			this.where = where;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			// message is written before where, the reverse of the constructor's parameter order.
			SerializeField(this.message, bytesToWrite, ref byteCount);
			SerializeField(this.where, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			// Example: where "Load" and message "done" give "Load->done"; a null part concatenates
			// as empty.
			return where + "->" + message;
		}
	}
	
	class DebugWait : WinformsDebugEvent
	{
		public DebugWait()
		{
		}
		
		/// <summary>
		/// With no fields, the record is just the type tag.
		/// </summary>
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
		}
		
		public override string ToString()
		{
			return "System is waiting for an event";
		}
	}
	
	class DebugTextChanged : WinformsDebugEvent
	{
		public string text;
		public int handle;
		
		public DebugTextChanged()
		{
		}
		
		public DebugTextChanged(int handle, string text)
		{
			this.text = text;
			this.handle = handle;
		}
		
		protected override void SerializeFields(byte[] bytesToWrite, ref int byteCount)
		{
			// The 4-byte handle comes first, then the length-prefixed text.
			SerializeField(this.handle, bytesToWrite, ref byteCount);
			SerializeField(this.text, bytesToWrite, ref byteCount);
		}
		
		public override string ToString()
		{
			return "Text changed: " + this.text;
		}
	}
}
