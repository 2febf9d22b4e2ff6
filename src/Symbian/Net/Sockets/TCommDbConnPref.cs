/*
 * A managed mirror of a native connection-preference object from commdb.dll. It is passed by ref
 * as the this pointer of each thiscall import, so native code reads and writes it in place. The
 * int constructor seeds every word, runs the native constructor and prints the contents before and
 * after. Each setter calls its native counterpart and prints the contents again.
 */
namespace Symbian.Net.Sockets
{
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Wrapper around TCommDbConnPref.
    /// </summary>
    internal struct TCommDbConnPref
    {
        /// <summary>
        /// Values count up from 0 and are passed to native code as int, so their order must match
        /// the native enumeration.
        /// </summary>
        public enum TCommDbDialogPref : int
        {
            ECommDbDialogPrefUnknown = 0,
            ECommDbDialogPrefPrompt,
            ECommDbDialogPrefWarn,
            ECommDbDialogPrefDoNotPrompt,
            ECommDbDialogPrefPromptIfWrongMode,
        };

        public enum TCommDbConnectionDirection : int
        {
            ECommDbConnectionDirectionUnknown,
            ECommDbConnectionDirectionOutgoing,
            ECommDbConnectionDirectionIncoming,
        };

        /// <summary>
        /// With no StructLayout attribute the struct is laid out sequentially, so these 19 fields
        /// are consecutive 4-byte words that native code addresses by position. Reordering, adding
        /// or removing any of them changes what the native calls read and write.
        /// </summary>
        uint _typeAndLength;
        int _maxLength;

        uint _1;
        uint _2;
        uint _3;
        uint _4;
        uint _5;
        uint _6;
        uint _7;
        uint _8;
        uint _9;

        uint _10;
        uint _11;
        uint _12;
        uint _13;
        uint _14;
        uint _15;
        uint _16;
        uint _17;

        // The constructor parameter is just to supply a signature that distinguishes 
        // between other constructor-esque methods.
        public TCommDbConnPref(int dummy)
        {
            // A struct constructor must assign every field before this can be passed by ref, so
            // all 19 words are set here before the native constructor runs.
            _typeAndLength = 0;
            _maxLength = 0;
            _1 = _2 = _3 = _4 = _5 = _6 = _7 = 0;
            _8 = 0x404DFC;
            _9 = 0xF8E08D70;
            _10 = 0;
            _11 = 0x2000;
            _12 = 0x404DE0;
            _13 = 0x10000000;
            _14 = 0;
            _15 = 0x40;
            _16 = 0;
            _17 = 0x100;

            // Dumping before and after the native constructor shows on the console which words it
            // changed.
            DumpContents();
            ctor(ref this);
            DumpContents();
        }

        internal void DumpContents()
        {
            // Prints one hex word per line in field order, 19 lines per call; _typeAndLength is
            // cast to int before formatting.
            Console.WriteLine("{0:x}", (int)_typeAndLength);
            Console.WriteLine("{0:x}", _maxLength);
            Console.WriteLine("{0:x}", _1);
            Console.WriteLine("{0:x}", _2);
            Console.WriteLine("{0:x}", _3);
            Console.WriteLine("{0:x}", _4);
            Console.WriteLine("{0:x}", _5);
            Console.WriteLine("{0:x}", _6);
            Console.WriteLine("{0:x}", _7);
            Console.WriteLine("{0:x}", _8);
            Console.WriteLine("{0:x}", _9);
            Console.WriteLine("{0:x}", _10);
            Console.WriteLine("{0:x}", _11);
            Console.WriteLine("{0:x}", _12);
            Console.WriteLine("{0:x}", _13);
            Console.WriteLine("{0:x}", _14);
            Console.WriteLine("{0:x}", _15);
            Console.WriteLine("{0:x}", _16);
            Console.WriteLine("{0:x}", _17);
        }
        
        /// <summary>
        /// Each setter changes the object in place through the native call and then prints all the
        /// words again.
        /// </summary>
        public void SetIapId(uint iapId)
        {
            SetIapId(ref this, iapId);
            DumpContents();
        }

        public void SetDialogPreference(TCommDbDialogPref dialogPref)
        {
            SetDialogPreference(ref this, dialogPref);
            DumpContents();
        }

        public void SetDirection(TCommDbConnectionDirection direction)
        {
            SetDirection(ref this, direction);
            DumpContents();
        }

        public void SetBearerSet(uint flags)
        {
            SetBearerSet(ref this, flags);
            DumpContents();
        }

        [DllImport("commdb.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#206")]
        private static extern void ctor(ref TCommDbConnPref _this);

        [DllImport("commdb.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#164")]
        private static extern void SetIapId(ref TCommDbConnPref _this, uint aIapId);
        [DllImport("commdb.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#162")]
        private static extern void SetDialogPreference(ref TCommDbConnPref _this, TCommDbDialogPref aDialogPref);
        [DllImport("commdb.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#163")]
        private static extern void SetDirection(ref TCommDbConnPref _this, TCommDbConnectionDirection aDirection);
        [DllImport("commdb.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#160")]
        private static extern void SetBearerSet(ref TCommDbConnPref _this, uint aBearerSet);
    }
}
