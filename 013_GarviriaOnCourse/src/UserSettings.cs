/*
 * Keeps per-user settings as named values grouped into sections. They are stored either in a
 * registry subkey under HKEY_CURRENT_USER or, when XmlPath is set, in an XML file. Each public
 * static call goes through one lazily created instance, whose Internal* methods replace invalid
 * path characters in the names with '-', lock the instance, and then work on a single cached open
 * registry key or on a cached XmlDocument that is saved after every change. Numbers and flags are
 * stored as invariant-culture text and parsed back, with the caller's default returned when a
 * value is missing or unparsable. Assigning SubKey or XmlPath switches the store and drops the
 * instance.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Threading;
using System.Diagnostics;
using System.Security;
using System.Globalization;
using Microsoft.Win32;

namespace Garviria.OnCourse
{

    public class UserSettings
    {

        /// <summary>
        /// Shared instance, created on first use of Instance and reset to null whenever SubKey or
        /// XmlPath is assigned, so the next call starts with empty caches.
        /// </summary>
        static object sPrivateInstance = null;

        /// <summary>
        /// Registry path under HKEY_CURRENT_USER; each section becomes a subkey of it. It is set to
        /// empty when XmlPath is assigned.
        /// </summary>
        static string sSubKey = @"Software\Garviria\OnCourse";
        /// <summary>
        /// When non-empty, selects the XML store (see IsXml) instead of the registry.
        /// </summary>
        static string sXmlPath = string.Empty;

        /// <summary>
        /// Section name belonging to fCachedKey; only one section's registry key is held open at a
        /// time.
        /// </summary>
        string fCachedName;
        RegistryKey fCachedKey;
        /// <summary>
        /// Navigator on the document's &lt;root&gt; element, reused across calls until the instance
        /// is replaced.
        /// </summary>
        XPathNavigator fCachedNavigator;
        /// <summary>
        /// Settings document, loaded from XmlPath on first use and kept in memory; every change is
        /// written back through FlushXml.
        /// </summary>
        XmlDocument fXml;

        UserSettings() 
        {
        }

        /// <summary>
        /// Releases the open registry key and drops the document when this instance is collected,
        /// for example after assigning SubKey or XmlPath has replaced it.
        /// </summary>
        ~UserSettings()
        {
           ClearCachedKey();
           ClearCachedXml();
        }

        /// <summary>
        /// Closes the open section key and forgets its name, so the next GetCachedKey reopens
        /// whichever section is asked for.
        /// </summary>
        void ClearCachedKey()
        {
            if( fCachedKey != null )
            {
                fCachedKey.Close();
                fCachedKey = null;
            }
            fCachedName = null;
        }
        void ClearCachedXml()
        {
            if( fCachedNavigator != null )
            {
                fCachedNavigator = null;
            }
            if( fXml != null )
            {
                fXml = null;
            }
        }

        /// <summary>
        /// Reuses the open key when the same section is asked for again; otherwise closes it and
        /// opens the new one. Example: reading from section Window twice uses one handle, while
        /// Window then Ink closes Window's key first.
        /// </summary>
        RegistryKey GetCachedKey( string section )
        {
            if( section == fCachedName )
            {
                return fCachedKey;
            }
            else
            {
                ClearCachedKey();
                fCachedName = section;
                // CreateSubKey opens the key writable and creates it if absent, so even a read
                // leaves an empty subkey behind.
                fCachedKey = Registry.CurrentUser.CreateSubKey( Path.Combine( SubKey, section ) );
                return fCachedKey;
            }
        }

        /// <summary>
        /// Scans the direct children named element for the first whose name attribute equals name,
        /// and returns null when none matches.
        /// </summary>
        static XPathNavigator SelectNamedChild( XPathNavigator parent, string element, string name )
        {
            XPathNodeIterator children = parent.SelectChildren( element, string.Empty );
            while( children.MoveNext() )
            {
                if( children.Current.GetAttribute( "name", string.Empty ) == name )
                {
                    // Cloned because the iterator's Current navigator moves on as iteration
                    // continues.
                    return children.Current.Clone();
                }
            }
            return null;
        }

        XPathNavigator GetXmlNode( string section )
        {
            return GetXmlNode( section, false );
        }
        /// <summary>
        /// Lazily loads the document, finds the &lt;root&gt; navigator and returns the
        /// &lt;section&gt; whose name attribute is section, appending an empty one first when
        /// create is true. The layout is &lt;root&gt;&lt;section name="S"&gt;&lt;value
        /// name="K"&gt;text&lt;/value&gt;&lt;/section&gt;&lt;/root&gt;.
        /// </summary>
        XPathNavigator GetXmlNode( string section, bool create )
        {
            if( fXml == null )
            {
                fXml = new XmlDocument();
                // Without a resolver, loading does not fetch external resources such as a
                // referenced DTD.
                fXml.XmlResolver = null;
                // A missing file, like an unparsable one below, starts an empty <root/> document
                // in memory; the file is written only on the next FlushXml.
                if( File.Exists( XmlPath ) )
                {
                    try
                    {
                        fXml.Load( XmlPath );
                    }
                    catch( XmlException e )
                    {
                        Debug.Fail( "Should never happen...we generate this xml" );
                        Trace.WriteLine( "Failed to load settings xml with: " + e.ToString() );
                        fXml.LoadXml( "<root/>" );
                    }
                }
                else
                {
                    fXml.LoadXml( "<root/>" );
                }
            }

            if( fCachedNavigator == null  )
            {
                fCachedNavigator = fXml.CreateNavigator().SelectSingleNode( "root" );
                // A loaded file whose top element is not <root> is replaced in memory by an empty
                // document, and the file is overwritten with it on the next flush.
                if( fCachedNavigator == null )
                {
                    fXml = new XmlDocument();
                    fXml.LoadXml( "<root/>" );
                    fCachedNavigator = fXml.CreateNavigator().SelectSingleNode( "root" );
                }
            }

            XPathNavigator node = SelectNamedChild( fCachedNavigator, "section", section );
            if( node == null && create )
            {
                // The writer inserts what it writes as the last child, and closing it commits the
                // insertion. The new element is then looked up again to obtain a navigator
                // positioned on it.
                XmlWriter writer = fCachedNavigator.AppendChild();
                writer.WriteStartElement( "section" );
                writer.WriteAttributeString( "name", section );
                writer.WriteEndElement();
                writer.Close();

                node = SelectNamedChild( fCachedNavigator, "section", section );
            }
            return node;

        }
        XPathNavigator GetXmlNode( string section, string key )
        {
            return GetXmlNode( section, key, false );
        }
        /// <summary>
        /// Same as the section overload, one level down: finds or creates the &lt;value&gt; element
        /// named key inside the section. With create false, a missing section or value yields null.
        /// </summary>
        XPathNavigator GetXmlNode( string section, string key, bool create )
        {
            XPathNavigator node = GetXmlNode( section, create );

            if( node == null )
            {
                return null;
            }
            XPathNavigator leaf = SelectNamedChild( node, "value", key );
            if( leaf == null && create )
            {
                XmlWriter writer = node.AppendChild();
                writer.WriteStartElement( "value" );
                writer.WriteAttributeString( "name", key );
                writer.WriteEndElement();
                writer.Close();

                leaf = SelectNamedChild( node, "value", key );
            }

            return leaf;

        }

        /// <summary>
        /// Saves the whole document to XmlPath; if the target directory does not exist, the change
        /// stays only in memory.
        /// </summary>
        void FlushXml()
        {
            string directory = Path.GetDirectoryName( XmlPath );
            if( fXml != null && ( string.IsNullOrEmpty( directory ) || Directory.Exists( directory ) ) )
            {
                fXml.Save( XmlPath );
            }
        }

        public static void Remove( string section, string key )
        {
            Instance.InternalRemove( section, key );
        }
        /// <summary>
        /// A null or empty key removes the whole section; otherwise only that one value is removed.
        /// Names are converted in both cases.
        /// </summary>
        void InternalRemove( string section, string key )
        {
            char[] invalid = Path.GetInvalidPathChars();
            for( int i = 0; i < invalid.Length; i++ )
            {
                char ch = invalid[i];
                section = section.Replace( ch, '-' );
                if( key != null )
                {
                    key = key.Replace( ch, '-' );
                }
            }

            // Locking the instance serialises access to the shared caches; every Internal* method
            // that touches a store does the same.
            lock( this )
            {
                if( key == null || key.Length == 0 )
                {
                    if( IsXml )
                    {
                        XPathNavigator leaf = GetXmlNode( section );
                        if( leaf != null )
                        {
                            leaf.DeleteSelf();
                            FlushXml();
                        }

                    }
                    else
                    {
                        // The cached handle is closed before the subkey is deleted, so no later
                        // call reuses a handle to the deleted key. Passing false makes deleting an
                        // absent subkey a no-op.
                        ClearCachedKey();
                        Registry.CurrentUser.DeleteSubKey( Path.Combine( SubKey, section ), false );
                    }
                }
                else
                {
                    if( IsXml )
                    {
                        XPathNavigator leaf = GetXmlNode( section, key );
                        if( leaf != null )
                        {
                            leaf.DeleteSelf();
                            FlushXml();
                        }
                    }
                    else
                    {
                        RegistryKey leaf = GetCachedKey( section );
                        if( leaf != null )
                        {
                            // Passing false ignores an absent value instead of raising.
                            leaf.DeleteValue( key, false );
                        }
                    }
                }

            }
        }


        public static string ReadString( string section, string key, string defaultValue )
        {
            return Instance.InternalReadString( section, key, defaultValue );
        }
        /// <summary>
        /// Returns the stored text, or defaultValue when the section or value is absent. The typed
        /// readers pass an empty default and treat an empty result as missing.
        /// </summary>
        string InternalReadString( string section, string key, string defaultValue )
        {
            string result = defaultValue;
            // Invalid path characters become '-' so the names pass through Path.Combine in the
            // registry path, and applying the same mapping on every read and write keeps names
            // matching. Example: key "a|b" is stored as "a-b", so it shares an entry with a key
            // literally named "a-b".
            char[] invalid = Path.GetInvalidPathChars();
            for( int i = 0; i < invalid.Length; i++ )
            {
                char ch = invalid[i];
                section = section.Replace( ch, '-' );
                key = key.Replace( ch, '-' );
            }

            lock( this )
            {
                if( IsXml )
                {
                    XPathNavigator leaf = GetXmlNode( section, key );
                    if( leaf != null )
                    {
                        result = leaf.Value;
                    }
                }
                else
                {
                    RegistryKey leaf = GetCachedKey( section );
                    if( leaf != null )
                    {
                        try
                        {
                            // GetValue returns defaultValue for an absent value; access refusals
                            // and argument errors are swallowed and also leave defaultValue.
                            result = (string)leaf.GetValue( key, defaultValue );
                        }
                        catch( SecurityException )
                        {
                        }
                        catch( ArgumentException )
                        {
                        }
                    }
                }
            }
            return result;
        }

        public static void Write( string section, string key, string value )
        {
            Instance.InternalWrite( section, key, value );
        }
        void InternalWrite( string section, string key, string value )
        {
            char[] invalid = Path.GetInvalidPathChars();
            for( int i = 0; i < invalid.Length; i++ )
            {
                char ch = invalid[i];
                section = section.Replace( ch, '-' );
                key = key.Replace( ch, '-' );
            }

            lock( this )
            {
                if( IsXml )
                {
                    // Passing create true builds the section and value elements on the first
                    // write, and the file is then saved at once.
                    XPathNavigator leaf = GetXmlNode( section, key, true );
                    if( leaf != null )
                    {
                        leaf.SetValue( value );
                        FlushXml();
                    }
                }
                else
                {
                    RegistryKey leaf = GetCachedKey( section );
                    if( leaf != null )
                    {
                        leaf.SetValue( key, value );
                    }
                }
            }
        }

        public static float ReadSingle( string section, string key, float defaultValue )
        {
            return Instance.InternalReadSingle( section, key, defaultValue );
        }
        /// <summary>
        /// Parses the text as an invariant-culture double and narrows it to float. Empty, missing
        /// or non-numeric text such as "abc" returns defaultValue.
        /// </summary>
        float InternalReadSingle( string section, string key, float defaultValue )
        {
            float result = (float)defaultValue;
            string value = InternalReadString( section, key, "" );
            if( value != null && value.Length > 0 )
            {
                try
                {
                    result = (float)double.Parse( value, CultureInfo.InvariantCulture );
                }
                catch( FormatException )
                {
                }
                catch( OverflowException )
                {
                }
                catch( ArgumentNullException )
                {
                }
            }
            return result;
        }

        public static void Write( string section, string key, float value )
        {
            Instance.InternalWrite( section, key, value );
        }
        void InternalWrite( string section, string key, float value )
        {
            // The invariant culture keeps '.' as the decimal point whatever the user's locale,
            // matching the parse in InternalReadSingle.
            string s = value.ToString( CultureInfo.InvariantCulture );
            InternalWrite( section, key, s );
        }


        public static int ReadInt32( string section, string key, int defaultValue )
        {
            return Instance.InternalReadInt32( section, key, defaultValue );
        }
        /// <summary>
        /// Same pattern as InternalReadSingle: invariant parse, with defaultValue on empty,
        /// malformed or out-of-range text such as "3000000000".
        /// </summary>
        int InternalReadInt32( string section, string key, int defaultValue )
        {
            int result = defaultValue;
            string value = InternalReadString( section, key, "" );
            if( value != null && value.Length > 0 )
            {
                try
                {
                    result = int.Parse( value, CultureInfo.InvariantCulture );
                }
                catch( FormatException )
                {
                }
                catch( OverflowException )
                {
                }
                catch( ArgumentNullException )
                {
                }
            }
            return result;
        }

        public static void Write( string section, string key, int value )
        {
            Instance.InternalWrite( section, key, value );
        }
        void InternalWrite( string section, string key, int value )
        {
            string s = value.ToString( CultureInfo.InvariantCulture );
            InternalWrite( section, key, s );
        }


        public static bool ReadBool( string section, string key, bool defaultValue )
        {
            return Instance.InternalReadBool( section, key, defaultValue );
        }
        /// <summary>
        /// Any positive integer reads as true, and zero or a negative as false. Non-numeric text
        /// such as "true" keeps defaultValue. Example: "1" gives true, "-2" gives false.
        /// </summary>
        bool InternalReadBool( string section, string key, bool defaultValue )
        {
            bool result = defaultValue;
            string value = InternalReadString( section, key, "" );
            if( value != null && value.Length > 0 )
            {
                try
                {
                    if( int.Parse( value, CultureInfo.InvariantCulture ) > 0 )
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch( FormatException )
                {
                }
                catch( OverflowException )
                {
                }
                catch( ArgumentNullException )
                {
                }
            }
            return result;
        }

        public static void Write( string section, string key, bool value )
        {
            Instance.InternalWrite( section, key, value );
        }
        void InternalWrite( string section, string key, bool value )
        {
            // Stored as "1" or "0" so the integer parse in InternalReadBool reads it back.
            string s = (value ? "1" : "0");
            InternalWrite( section, key, s );
        }

        public static long ReadInt64( string section, string key, long defaultValue )
        {
            return Instance.InternalReadInt64( section, key, defaultValue );
        }
        /// <summary>
        /// Text beyond the long range raises OverflowException, which falls back to defaultValue.
        /// </summary>
        long InternalReadInt64( string section, string key, long defaultValue )
        {
            long result = defaultValue;
            string value = InternalReadString( section, key, "" );
            if( value != null && value.Length > 0 )
            {
                try
                {
                    result = long.Parse( value, CultureInfo.InvariantCulture );
                }
                catch( FormatException )
                {
                }
                catch( OverflowException )
                {
                }
                catch( ArgumentNullException )
                {
                }
            }
            return result;
        }

        public static void Write( string section, string key, long value )
        {
            Instance.InternalWrite( section, key, value );
        }
        void InternalWrite( string section, string key, long value )
        {
            string s = value.ToString( CultureInfo.InvariantCulture );
            InternalWrite( section, key, s );
        }

        public static byte[] ReadBytes( string section, string key, byte[] defaultValue )
        {
            return Instance.InternalReadBytes( section, key, defaultValue );
        }
        /// <summary>
        /// Unlike the text readers, this returns straight from inside the lock. defaultValue comes
        /// back when the entry is absent or, in the registry, when the stored value is not an
        /// array.
        /// </summary>
        byte[] InternalReadBytes( string section, string key, byte[] defaultValue )
        {
            char[] invalid = Path.GetInvalidPathChars();
            for( int i = 0; i < invalid.Length; i++ )
            {
                char ch = invalid[i];
                section = section.Replace( ch, '-' );
                key = key.Replace( ch, '-' );
            }

            lock( this )
            {
                if( IsXml )
                {
                    XPathNavigator leaf = GetXmlNode( section, key );
                    if( leaf != null )
                    {
                        // Converts the element's text back through XPath typed-value conversion,
                        // the counterpart of SetTypedValue in the byte[] InternalWrite.
                        return (byte[])leaf.ValueAs( typeof( byte[] ) );
                    }
                }
                else
                {
                    RegistryKey leaf = GetCachedKey( section );
                    if( leaf != null )
                    {
                        object value = leaf.GetValue( key );
                        // Only array values are cast; a string or number stored under this name
                        // yields defaultValue.
                        if( value is Array )
                        {
                            return (byte[])value;
                        }
                    }
                }
            }
            return defaultValue;
        }

        public static void Write( string section, string key, byte[] value )
        {
            Instance.InternalWrite( section, key, value );
        }
        void InternalWrite( string section, string key, byte[] value )
        {
            char[] invalid = Path.GetInvalidPathChars();
            for( int i = 0; i < invalid.Length; i++ )
            {
                char ch = invalid[i];
                section = section.Replace( ch, '-' );
                key = key.Replace( ch, '-' );
            }

            lock( this )
            {
                if( IsXml )
                {
                    XPathNavigator leaf = GetXmlNode( section, key, true );
                    if( leaf != null )
                    {
                        // SetTypedValue stores the bytes as text that ValueAs can convert back in
                        // InternalReadBytes.
                        leaf.SetTypedValue( value );
                        FlushXml();
                    }
                }
                else
                {
                    RegistryKey leaf = GetCachedKey( section );
                    if( leaf != null )
                    {
                        // A byte array is stored as a binary registry value.
                        leaf.SetValue( key, value );
                    }
                }
            }
        }

        /// <summary>
        /// The store is XML exactly when XmlPath is non-empty; otherwise the registry under SubKey
        /// is used.
        /// </summary>
        static bool IsXml
        {
            get
            {
                return !string.IsNullOrEmpty( sXmlPath );
            }
        }

        public static string SubKey
        {
            get
            {
                return sSubKey;
            }
            // Choosing the registry clears XmlPath and drops the instance, so the next call starts
            // with fresh caches.
            set
            {
                sSubKey = value;
                sXmlPath = string.Empty;
                sPrivateInstance = null;
            }
        }

        public static string XmlPath
        {
            get
            {
                return sXmlPath;
            }
            // Choosing XML clears SubKey and drops the instance, taking its cached registry key
            // and old document with it.
            set
            {
                sXmlPath = value;
                sSubKey = string.Empty;
                sPrivateInstance = null;
            }
        }

        /// <summary>
        /// Several threads may each build an instance, but CompareExchange publishes only the first
        /// one stored. The others are discarded, and every caller returns the published instance.
        /// </summary>
        static UserSettings Instance
        {
            get
            {
                if( sPrivateInstance == null )
                {
                    UserSettings setting = new UserSettings();

                    // I'm doing a memory barrier just in case for portability...
                    Thread.MemoryBarrier();

                    Interlocked.CompareExchange( ref sPrivateInstance, setting, null );
                }

                return (UserSettings)sPrivateInstance;
            }
        }
    }

}
