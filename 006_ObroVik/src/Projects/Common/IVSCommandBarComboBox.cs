/*
 * Declares a COM interface for a native command bar control that keeps a drop-down list of
 * strings, so .NET code can cast the control to it and call its members directly. The interface is
 * IUnknown-based, so the runtime calls each member through its vtable slot in declaration order.
 * Each property accessor takes its own slot, getter before setter, and the DispId values only
 * matter to late-bound IDispatch callers. Members run from accessibility members with DispIds
 * -5000 to -5018, through Application and Creator and the general control members up to Reserved7,
 * to the list members from AddItem onward. No member uses PreserveSig, so the runtime turns a
 * failing HRESULT into a thrown exception, and the managed return value comes from the native
 * retval slot.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common {
  [ComImport]
  [Guid("B9223DAC-9C92-4916-9396-6E7673A93724")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IVSCommandBarComboBox
  {
    /// <summary>
    /// The parent comes back as an IDispatch pointer wrapped in an object, so callers cast it or
    /// use late binding.
    /// </summary>
    [DispId(-5000)]
    object accParent
    {
      [DispId(-5000)]
      [return: MarshalAs(UnmanagedType.IDispatch)]
      [TypeLibFunc(64)]
      get;
    }

    [DispId(-5001)]
    int accChildCount
    {
      [DispId(-5001)]
      get;
    }

    /// <summary>
    /// Each get_IndexN method takes a VARIANT child identifier in varChild. They differ only in
    /// DispId and return marshaling: this one hands the child back as an IDispatch object.
    /// </summary>
    [DispId(-5002)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object get_Index1(object varChild);

    [DispId(-5003)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string get_Index2(object varChild);

    /// <summary>
    /// Shares DispId -5003 with get_Index2 and is its setter slot, so it must stay directly after
    /// get_Index2 to keep the getter-then-setter order.
    /// </summary>
    [DispId(-5003)]
    void set_Index2(object varChild, [In] [MarshalAs(UnmanagedType.BStr)] string value);

    /// <summary>
    /// The getter and setter of this object-keyed indexer take two consecutive slots under DispId
    /// -5004, and the string is marshaled as a BSTR in both directions.
    /// </summary>
    [DispId(-5004)]
    string this[object varChild]
    {
      [DispId(-5004)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(-5004)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(-5005)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string get_Index4(object varChild);

    /// <summary>
    /// A Struct return is a VARIANT converted to the matching managed type, so the result may be a
    /// boxed number, a string or null, and callers must check its type.
    /// </summary>
    [DispId(-5006)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object get_Index5(object varChild);

    [DispId(-5007)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object get_Index6(object varChild);

    [DispId(-5008)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string get_Index7(object varChild);

    /// <summary>
    /// pszHelpFile is passed as a raw IntPtr, so no string marshaling happens for it and the caller
    /// supplies the pointer value as is.
    /// </summary>
    [DispId(-5009)]
    int this[IntPtr pszHelpFile, object varChild]
    {
      [DispId(-5009)]
      get;
    }

    [DispId(-5010)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string get_Index8(object varChild);

    /// <summary>
    /// Like accSelection below, the result is a VARIANT that may hold a number or an object
    /// depending on what the native side returns.
    /// </summary>
    [DispId(-5011)]
    object accFocus
    {
      [DispId(-5011)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }

    [DispId(-5012)]
    object accSelection
    {
      [DispId(-5012)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }

    [DispId(-5013)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string get_Index9(object varChild);

    /// <summary>
    /// flagsSelect is passed through unchanged as an int, and varChild is an optional VARIANT that
    /// callers may omit.
    /// </summary>
    [DispId(-5014)]
    void accSelect([In] int flagsSelect, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varChild);

    /// <summary>
    /// The native side fills all four out values, which give the left, top, width and height of the
    /// target. varChild is optional.
    /// </summary>
    [DispId(-5015)]
    void accLocation(out int pxLeft, out int pyTop, out int pcxWidth, out int pcyHeight, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varChild);

    /// <summary>
    /// navDir is passed as a plain int, and the optional varStart gives the starting element; the
    /// reached element comes back as a VARIANT.
    /// </summary>
    [DispId(-5016)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object accNavigate([In] int navDir, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varStart);

    /// <summary>
    /// Takes the point as two ints and returns whatever lies there as a VARIANT.
    /// </summary>
    [DispId(-5017)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object accHitTest([In] int xLeft, [In] int yTop);

    [DispId(-5018)]
    void accDoDefaultAction([In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varChild);

    /// <summary>
    /// Returned as IDispatch, unlike Parent, which is marshaled as a plain interface pointer.
    /// </summary>
    [DispId(1610809344)]
    object Application
    {
      [DispId(1610809344)]
      [return: MarshalAs(UnmanagedType.IDispatch)]
      get;
    }

    [DispId(1610809345)]
    int Creator
    {
      [DispId(1610809345)]
      get;
    }

    [DispId(1610874880)]
    bool BeginGroup
    {
      [DispId(1610874880)]
      get;
      [DispId(1610874880)]
      [param: In]
      set;
    }

    [DispId(1610874882)]
    bool BuiltIn
    {
      [DispId(1610874882)]
      get;
    }

    /// <summary>
    /// Setting Caption sends the managed string as a BSTR that the runtime allocates and frees
    /// around the call. The other string properties below work the same way.
    /// </summary>
    [DispId(1610874883)]
    string Caption
    {
      [DispId(1610874883)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610874883)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1610874885)]
    object Control
    {
      [DispId(1610874885)]
      [return: MarshalAs(UnmanagedType.IDispatch)]
      get;
    }

    /// <summary>
    /// Both arguments are optional VARIANTs, and the copy comes back as an interface pointer
    /// wrapped in an object. Move has the same shape.
    /// </summary>
    [DispId(1610874886)]
    [return: MarshalAs(UnmanagedType.Interface)]
    object Copy([In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Bar, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Before);

    /// <summary>
    /// Temporary is an optional VARIANT and may be omitted.
    /// </summary>
    [DispId(1610874887)]
    void Delete([In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Temporary);

    [DispId(1610874888)]
    string DescriptionText
    {
      [DispId(1610874888)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610874888)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1610874890)]
    bool Enabled
    {
      [DispId(1610874890)]
      get;
      [DispId(1610874890)]
      [param: In]
      set;
    }

    [DispId(1610874892)]
    void Execute();

    [DispId(1610874893)]
    int Height
    {
      [DispId(1610874893)]
      get;
      [DispId(1610874893)]
      [param: In]
      set;
    }

    [DispId(1610874895)]
    int HelpContextId
    {
      [DispId(1610874895)]
      get;
      [DispId(1610874895)]
      [param: In]
      set;
    }

    [DispId(1610874897)]
    string HelpFile
    {
      [DispId(1610874897)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610874897)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    /// <summary>
    /// Id, Index and InstanceId have only a getter, so each takes a single vtable slot.
    /// </summary>
    [DispId(1610874899)]
    int Id
    {
      [DispId(1610874899)]
      get;
    }

    [DispId(1610874900)]
    int Index
    {
      [DispId(1610874900)]
      get;
    }

    [DispId(1610874901)]
    int InstanceId
    {
      [DispId(1610874901)]
      get;
    }

    [DispId(1610874902)]
    [return: MarshalAs(UnmanagedType.Interface)]
    object Move([In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Bar, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Before);

    [DispId(1610874903)]
    int Left
    {
      [DispId(1610874903)]
      get;
    }

    /// <summary>
    /// OLEUsage, Type and Style are unsigned ints, and the managed side does not check their
    /// values.
    /// </summary>
    [DispId(1610874904)]
    uint OLEUsage
    {
      [DispId(1610874904)]
      get;
      [DispId(1610874904)]
      [param: In]
      set;
    }

    [DispId(1610874906)]
    string OnAction
    {
      [DispId(1610874906)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610874906)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1610874908)]
    object Parent
    {
      [DispId(1610874908)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(1610874909)]
    string Parameter
    {
      [DispId(1610874909)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610874909)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1610874911)]
    int Priority
    {
      [DispId(1610874911)]
      get;
      [DispId(1610874911)]
      [param: In]
      set;
    }

    [DispId(1610874913)]
    void Reset();

    [DispId(1610874914)]
    void SetFocus();

    [DispId(1610874915)]
    string Tag
    {
      [DispId(1610874915)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610874915)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1610874917)]
    string TooltipText
    {
      [DispId(1610874917)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610874917)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1610874919)]
    int Top
    {
      [DispId(1610874919)]
      get;
    }

    [DispId(1610874920)]
    uint Type
    {
      [DispId(1610874920)]
      get;
    }

    [DispId(1610874921)]
    bool Visible
    {
      [DispId(1610874921)]
      get;
      [DispId(1610874921)]
      [param: In]
      set;
    }

    [DispId(1610874923)]
    int Width
    {
      [DispId(1610874923)]
      get;
      [DispId(1610874923)]
      [param: In]
      set;
    }

    [DispId(1610874925)]
    bool IsPriorityDropped
    {
      [DispId(1610874925)]
      get;
    }

    /// <summary>
    /// Reserved1 through Reserved7 take no arguments and only hold vtable slots. Removing or
    /// reordering them would shift AddItem and every later member onto the wrong native function.
    /// </summary>
    [DispId(1610874926)]
    void Reserved1();

    [DispId(1610874927)]
    void Reserved2();

    [DispId(1610874928)]
    void Reserved3();

    [DispId(1610874929)]
    void Reserved4();

    [DispId(1610874930)]
    void Reserved5();

    [DispId(1610874931)]
    void Reserved6();

    [DispId(1610874932)]
    void Reserved7();

    /// <summary>
    /// Text is sent as a BSTR. Index is an optional VARIANT, so it can be left out.
    /// </summary>
    [DispId(1610940416)]
    void AddItem([In] [MarshalAs(UnmanagedType.BStr)] string Text, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Index);

    [DispId(1610940417)]
    void Clear();

    [DispId(1610940418)]
    int DropDownLines
    {
      [DispId(1610940418)]
      get;
      [DispId(1610940418)]
      [param: In]
      set;
    }

    [DispId(1610940420)]
    int DropDownWidth
    {
      [DispId(1610940420)]
      get;
      [DispId(1610940420)]
      [param: In]
      set;
    }

    /// <summary>
    /// This string indexer differs from the object-keyed one only by parameter type. C# overload
    /// resolution binds an int argument such as list[0] here, while a value typed as object binds
    /// to the varChild indexer.
    /// </summary>
    [DispId(1610940422)]
    string this[int Index]
    {
      [DispId(1610940422)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610940422)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }

    /// <summary>
    /// Read-only, so it has a single getter slot between the ItemN indexer's setter and
    /// ListHeaderCount.
    /// </summary>
    [DispId(1610940424)]
    int ListCount
    {
      [DispId(1610940424)]
      get;
    }

    [DispId(1610940425)]
    int ListHeaderCount
    {
      [DispId(1610940425)]
      get;
      [DispId(1610940425)]
      [param: In]
      set;
    }

    [DispId(1610940427)]
    int ListIndex
    {
      [DispId(1610940427)]
      get;
      [DispId(1610940427)]
      [param: In]
      set;
    }

    /// <summary>
    /// Takes the item position as a plain int, not a VARIANT, unlike AddItem's optional Index.
    /// </summary>
    [DispId(1610940429)]
    void RemoveItem([In] int Index);

    [DispId(1610940430)]
    uint Style
    {
      [DispId(1610940430)]
      get;
      [DispId(1610940430)]
      [param: In]
      set;
    }

    /// <summary>
    /// Text is the last member, so its getter and setter occupy the final two vtable slots.
    /// </summary>
    [DispId(1610940432)]
    string Text
    {
      [DispId(1610940432)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(1610940432)]
      [param: In]
      [param: MarshalAs(UnmanagedType.BStr)]
      set;
    }
  }
}
