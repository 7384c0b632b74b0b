/*
 * Declares the managed shapes a MAPI wrapper passes across the native boundary. These are bit-flag
 * enumerations for logon, opening message stores, saving changes and opening properties, plain
 * code enumerations for attachment methods and object types, and fixed-size opaque structs that
 * reserve memory for native sessions, stores, folders, messages, tables, streams and VARIANT data.
 * The flag enums are uint-based and combine with bitwise OR: OpenMsgStoreFlags.Write |
 * OpenMsgStoreFlags.NoDialog gives 0x4 | 0x1 = 0x5, and DeferredErrors has the same 0x8 in every
 * enum that declares it. Each Default member is 0, so it means no bits set, and Enum.HasFlag with
 * it returns true for any value. AttachMethod and ObjectType have no Flags attribute, so each
 * value is a single code and is not meant to be combined. Every struct holds one private field,
 * and its StructLayout Size pads it to a fixed byte count with no managed accessors.
 */
using System;
using System.Runtime.InteropServices;

#region tagVARIANT Structure
/// <summary>
/// Opaque storage for a native VARIANT and its union members.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tagVARIANT {
    /// <summary>
    /// The one declared field covers bytes 0 to 7, and the Size of 24 pads the struct to 24 bytes
    /// in unmanaged memory. The nested types below add nothing to that size, because a nested type
    /// declaration is not an instance field of tagVARIANT.
    /// </summary>
    private long data;

    /// <summary>
    /// This explicit-layout struct declares no fields, so its whole 24-byte extent comes from the
    /// Size value. With no FieldOffset attributes there are no offsets to keep in step, and
    /// default(VariantPayload) is 24 zero bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantPayload {
        /// <summary>
        /// Sequential layout puts the lone long at offset 0 and pads to 24 bytes. That leaves 24 -
        /// 8 = 16 bytes past the field, the same width the union struct beneath it declares.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantPayloadHeader {
            /// <summary>
            /// The field is private and has no property, so the header is handled only as a whole
            /// value. Assigning a VariantPayloadHeader copies it as a value type rather than
            /// sharing one instance.
            /// </summary>
            private long data;

            /// <summary>
            /// This struct has explicit layout and no fields, so the Size of 16 alone fixes its
            /// extent.
            /// </summary>
            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantPayloadHeaderUnion {
                /// <summary>
                /// The innermost tail is sequential and 16 bytes, and its 8-byte long leaves 8
                /// bytes of padding. Size acts as a minimum, so changing the field to a 4-byte int
                /// would still keep the struct at 16 bytes, while fields wider than 16 bytes would
                /// override it.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantPayloadHeaderUnionTail {
                    /// <summary>
                    /// This field occupies offset 0 of the 16-byte tail, and bytes 8 to 15 exist
                    /// only through the Size value.
                    /// </summary>
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// Each variant from here to VariantQuindenary repeats the 24/24/16/16 nesting of
    /// VariantPayload under its own names. They are separate types, so a change to one variant's
    /// sizes or fields does not carry over to the others and has to be repeated wherever the
    /// layouts must agree.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantSecondary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantSecondaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantSecondaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantSecondaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// This variant has the same shape as VariantPayload: an explicit 24-byte outer struct, a
    /// sequential 24-byte header holding one long, and a 16-byte union and tail.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantTertiary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantTertiaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantTertiaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantTertiaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// The sizes match the other variants: 24 bytes for the outer struct and header, and 16 for the
    /// union and tail. Resizing only this one would make it differ from its fourteen siblings.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantQuaternary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantQuaternaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantQuaternaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantQuaternaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantQuinary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantQuinaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantQuinaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantQuinaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// Declaring this variant inside tagVARIANT only scopes its name. Code outside refers to it as
    /// tagVARIANT.VariantSenary, and it never becomes part of a tagVARIANT value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantSenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantSenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantSenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantSenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantSeptenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantSeptenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantSeptenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantSeptenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantOctonary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantOctonaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantOctonaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantOctonaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// This variant has the same four-level nesting. Only the outer struct and the union use
    /// explicit layout, and neither declares fields, so their Size values are their entire content.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantNonary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantNonaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantNonaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantNonaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantDenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantDenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantDenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantDenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantUndenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantUndenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantUndenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantUndenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// The header's long again sits at offset 0, with 16 padding bytes after it, matching the union
    /// size declared inside.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantDuodenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantDuodenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantDuodenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantDuodenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantTredenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantTredenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantTredenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantTredenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantQuattuordenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantQuattuordenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantQuattuordenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantQuattuordenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// VariantQuindenary is the fifteenth and last variant. None of the fifteen is a field of
    /// tagVARIANT, so tagVARIANT stays 24 bytes however many variants are declared.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct VariantQuindenary {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct VariantQuindenaryHeader {
            private long data;

            [StructLayout(LayoutKind.Explicit, Size = 16)]
            internal struct VariantQuindenaryHeaderUnion {
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct VariantQuindenaryHeaderUnionTail {
                    private long data;
                }
            }
        }
    }
}
#endregion

#region LayoutRecord Structure
/// <summary>
/// Opaque storage for a native record.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]  // Do not reorder fields or add properties.
internal struct LayoutRecord {
    /// <summary>
    /// A 4-byte int at offset 0 is padded by the Size of 36 to 36 bytes, leaving 32 bytes beyond
    /// the field. Because the int aligns to 4, an array of LayoutRecord in unmanaged memory places
    /// elements 36 bytes apart.
    /// </summary>
    private int data;
}
#endregion

namespace CrtImplementationDetails {
    #region ActivationContext Structure
    /// <summary>
    /// Opaque storage for a native activation context.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]  // Do not reorder fields or add properties.
    internal struct ActivationContext {
        /// <summary>
        /// This struct is sequential with one long and a Size of 24. It spans 24 bytes, and the
        /// field covers only the first 8.
        /// </summary>
        private long data;
    }
    #endregion

    #region LanguageSupport Structure
    /// <summary>
    /// Wraps a set of functions to load the linguistic support DLL and get a pointer to the 
    /// DLLs functions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]  // Do not reorder fields or add properties.
    internal struct LanguageSupport {
        /// <summary>
        /// The long fills the declared 8 bytes exactly, so the struct has no padding and its size
        /// equals the field's.
        /// </summary>
        private long data;
    }
    #endregion
}

namespace Garviria.Mapi {
    #region LogonFlags Enumeration
    /// <summary>
    /// Flags that define the logon method.
    /// </summary>
    [Flags]
    public enum LogonFlags : uint {
        /// <summary>
        /// Default logon using no flags.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Prompt users on the screen for valid credentials if needed during logon.
        /// </summary>
        LogonUI = 1, // Indicates that a logon UI should be launched as part of the login call.
        /// <summary>
        /// If logon fails, prompt user to attempt to change their password on the screen.
        /// </summary>
        PasswordUI = 0x00020000, // Password expired; ask if it should be changed.
        None = Default, // The name the callers use for no flags.
    }
    #endregion

    #region OpenMsgStoreFlags Enumeration
    /// <summary>
    /// Flags used to control how a message store is opened.
    /// </summary>
    [Flags]
    public enum OpenMsgStoreFlags : uint {
        /// <summary>
        /// Unused.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Requests write access to the message store.
        /// </summary>
        Write = 0x00000004,
        /// <summary>
        /// Suppresses dialogs while the message store is opened.
        /// </summary>
        NoDialog = 0x00000001,
        /// <summary>
        /// The message store is not used to send or receive mail.
        /// </summary>
        NoMail = 0x00000080,
        /// <summary>
        /// Opens the message store as a temporary store.
        /// </summary>
        Temporary = 0x00000020,
        /// <summary>
        /// Allows errors to be reported later rather than when the store is opened.
        /// </summary>
        DeferredERrors = 0x00000008,
        /// <summary>
        /// Requests the highest access permitted.
        /// </summary>
        BestAccess = 0x00000010,
    }
    #endregion

    #region SaveChangesFlags Enumeration
    /// <summary>
    /// Flags that control the saving of message changes.
    /// </summary>
    [Flags]
    public enum SaveChangesFlags : uint {
        /// <summary>
        /// Causes Save to defer completion of the save and return immediately. The save 
        /// completes in the background when the container is next committed.
        /// </summary>
        DeferSaveChanges = 0x40000000,
        /// <summary>
        /// Tells the calling Save not to retrieve any errors that were encountered while saving.
        /// </summary>
        DeferredErrors = 0x00000008,
        /// <summary>
        /// Tells the object that the caller intends to save changes again after the current save operation.
        /// </summary>
        KeepOpenReadWrite = 0x00000002,
        /// <summary>
        /// Tells the object that the caller intends to reload the object after the current save operation.
        /// </summary>
        KeepOpenReadOnly = 0x00000001,
        /// <summary>
        /// Can be used on any object. Forces the server to save the object regardless of whether any 
        /// properties on the client have changed since the Save was last called.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Objectives: 
        /// This flag can be used to force the server to save the object regardless of whether any 
        /// properties on the client have changed since <b>Save</b> was last called. 
        /// When this flag is set, the server does not verifiy that the properties have changed.
        /// Rationale: This flag is useful for applications such as providers that reconstruct their internal 
        /// state from the object during a save. If they are not allowed to save the object when no changes 
        /// have been made, then the extra work done prior to the save would be wasted. 
        /// When this bit is not set, the Save does not always force a save.
        /// Impacts: Depending on the provider, this flag can add processing overhead if it causes them to save when they would not 
        /// have otherwise.
        /// </para>
        /// </remarks>
        ForceSave = 4,
        /// <summary>
        /// No flags.
        /// </summary>
        Default = 0,
        // The names the callers use for a plain and a forced save.
        SaveChanges = Default,
        UpdateForce = ForceSave,
        ResolveAndOverwrite = ForceSave,
    }
    #endregion

    #region AccessFlags Enumeration
    /// <summary>
    /// Flags that suggest how a property value is manipulated when it is opened, whether the 
    /// property accepts modifications and whether failures are reported at once or deferred.
    /// </summary>
    [Flags]
    public enum AccessFlags : uint {
        /// <summary>
        /// Indicates that the opened property is expected to be modified.  
        /// Typically this indicates you want to write the stream.
        /// </summary>
        Modify = 0x00000001,
        /// <summary>
        /// Unused.
        /// </summary>
        Default = 0x00000000,
        /// <summary>
        /// The call may defer reporting failures until the properties are saved.
        /// </summary>
        DeferredErrors = 0x00000008,
        /// <summary>
        /// Requests the highest access permitted.
        /// </summary>
        BestAccess = 0x00000010,
        /// <summary>
        /// Instructs the object to create the property if it does not already exist.
        /// </summary>
        Create = 0x00000002,
        // The names the callers use for read-write access and creating properties.
        ReadWrite = Modify,
        Write = Modify,
        MapiModify = Modify,
        CreateProps = Create,
    }
    #endregion

    #region AttachMethod Enumeration
    /// <summary>
    /// Attachment methods used when adding attachments to a message.
    /// </summary>
    public enum AttachMethod : int {
        /// <summary>
        /// The attachment refers to a file by a path that is resolved to a full path.
        /// </summary>
        ByRefResolve = 3,
        /// <summary>
        /// The attachment data is stored in the message itself.
        /// </summary>
        ByValue = 1,
        /// <summary>
        /// The attachment refers to a file by its path.
        /// </summary>
        ByReference = 2,
        /// <summary>
        /// The attachment refers to a file by its path only.
        /// </summary>
        ByRefOnly = 4,
        /// <summary>
        /// The attachment is an embedded message.
        /// </summary>
        EmbeddedMsg = 5,
        /// <summary>
        /// No attachment data, use only to create a placeholder.
        /// </summary>
        NoAttachment = 0,
        /// <summary>
        /// The attachment is an OLE object.
        /// </summary>
        Ole = 6,
    }
    #endregion

    #region ObjectType Enumeration
    /// <summary>
    /// Supported MAPI Object types.
    /// </summary>
    public enum ObjectType : uint {
        /// <summary>
        /// Zero is the default for any enum, so an ObjectType field that is never assigned, or
        /// default(ObjectType), reads as Unknown.
        /// </summary>
        Unknown = 0,
        MessageStore = 1,
        AddressBook = 2,
        Folder = 3,
        AddressBookContainer = 4,
        /// <summary>
        /// Values run from 0 to 12 without gaps, for example Message is 5 and Attachment is 7. The
        /// enum has no Flags attribute, so Message | MailUser gives 5 | 6 = 7, which reads as
        /// Attachment rather than as both types.
        /// </summary>
        Message = 5,
        MailUser = 6,
        Attachment = 7,
        DistributionList = 8,
        ProfileSection = 9,
        Status = 10,
        Session = 11,
        /// <summary>
        /// FromInfo, at 12, is the highest named value. Casting any other uint, such as 13, to
        /// ObjectType still succeeds, but it gives an unnamed value for which Enum.IsDefined
        /// returns false.
        /// </summary>
        FromInfo = 12,
    }
    #endregion

    #region MapiSqlRestriction Class
    /// <summary>
    /// Wrapper for creating MAPI restrictions.
    /// </summary>
    internal class MapiSqlRestriction {
        /// <summary>
        /// Points to an SRestriction structure.
        /// </summary>
        unsafe public _SRestriction* RestrictionPointer;
    }
    #endregion

    #region MhBstr Structure
    /// <summary>
    /// A wide string wrapper that converts unmanaged memory blocks to managed strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]  // Do not reorder fields or add properties.
    internal struct CMhBstr { // class MhBstr
        /// <summary>
        /// The long fills the struct's 8 bytes exactly, so CMhBstr is a single 8-byte value with no
        /// padding.
        /// </summary>
        private long data;
    }
    #endregion
    #region MhBstrA Structure
    /// <summary>
    /// A std::string wrapper that converts unmanaged memory blocks to managed strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]  // Do not reorder fields or add properties.
    internal struct CMhBstrA { // class MhBstrA
        /// <summary>
        /// CMhBstrA has the same 8-byte shape as CMhBstr, but the two are distinct types. One
        /// cannot be passed where the other is expected without an explicit conversion.
        /// </summary>
        private long data;
    }
    #endregion
    #region MhBuffer Structure
    /// <summary>
    /// Wraps an unmanaged buffer of bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]  // Do not reorder fields or add properties.
    internal struct CMhBuffer { // class MhBuffer
        /// <summary>
        /// This buffer wrapper also holds one long in exactly 8 bytes, so copying a CMhBuffer
        /// copies those 8 bytes as a value.
        /// </summary>
        private long data;
    }
    #endregion

    #region MapiErrorEntry Structure
    /// <summary>
    /// Wraps a LpMapiError pointer from MAPI.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]  // Do not reorder fields or add properties.
    internal struct MapiErrorEntry {
        #region Private Fields
        /// <summary>
        /// Only the first 8 of the 16 declared bytes belong to this field, and the other 8 are
        /// padding set by Size.
        /// </summary>
        private long data;
        #endregion
    }
    #endregion

    #region Native Handle Structures
    /// <summary>
    /// Opaque native message handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct MessageHandle {
        /// <summary>
        /// Each handle struct from here down holds one long in exactly 8 bytes. Because they are
        /// distinct value types, a store handle cannot be passed where a message handle is
        /// expected, even though their layouts are identical.
        /// </summary>
        private long data;
    }

    /// <summary>
    /// Opaque native message store handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct StoreHandle {
        /// <summary>
        /// The Size of 8 matches the long, so StoreHandle has no padding and every byte of it
        /// belongs to data.
        /// </summary>
        private long data;
    }

    /// <summary>
    /// Opaque native folder handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct FolderHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native table handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct TableHandle {
        /// <summary>
        /// TableHandle has the same layout as the other handles, and its type alone marks the value
        /// as a table handle.
        /// </summary>
        private long data;
    }

    /// <summary>
    /// Opaque native contents handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ContentsHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native attachment handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct AttachHandle {
        /// <summary>
        /// Being a struct, an AttachHandle is copied by value. Two copies hold equal data but are
        /// separate values, so changing one does not change the other.
        /// </summary>
        private long data;
    }

    /// <summary>
    /// Opaque native session handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct SessionHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native object handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ObjectHandle {
        /// <summary>
        /// As with every handle here, default(ObjectHandle) has data equal to 0, because the fields
        /// of a value type start zeroed.
        /// </summary>
        private long data;
    }

    /// <summary>
    /// Opaque native profile handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ProfileHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native row handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct RowHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native stream handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct StreamHandle {
        /// <summary>
        /// StreamHandle is an 8-byte sequential struct with no accessors, so its content is
        /// reachable only as a whole value.
        /// </summary>
        private long data;
    }

    /// <summary>
    /// Opaque native recipient handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct RecipientHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native list handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ListHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native entry handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct EntryHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native buffer handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BufferHandle {
        /// <summary>
        /// BufferHandle is a type separate from CMhBuffer, although both are one long in 8 bytes.
        /// </summary>
        private long data;
    }

    /// <summary>
    /// Opaque native channel handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ChannelHandle {
        private long data;
    }

    /// <summary>
    /// Opaque native cursor handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CursorHandle {
        /// <summary>
        /// CursorHandle is the last of the seventeen handle types, all of which share the
        /// one-field, 8-byte layout.
        /// </summary>
        private long data;
    }
    #endregion
}
