/*
 * Models the distinctive attributes of a goods item and builds the web controls for choosing and
 * showing their values. QIGoodsDistingAttrs is built per goods: for GoodsType 2 it loads variants,
 * otherwise it asks QIGoodsDAHelper for a flat list of QIGoodsDADefinition objects. Each
 * definition finds its parent by matching an IC/U pair within that same list, and its selectable
 * Values are narrowed by the parent's current value. Setting a value on a definition clears or
 * resets the values of its child definitions through the container's GetChildrenAttributes, so
 * SetAttributesCurrentValues applies values row by row through OrderedAttributes. Edit controls
 * rebuild their item lists in PreRender from the current Values and raise a change event when a
 * selection changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using FENDANIA.Portal;

namespace FENDANIA.Shop
{
  #region QIGoodsDistingAttrs

  /// <summary>
  /// Container of ditingive attributes of given goods or goods variants.
  /// </summary>
  public class QIGoodsDistingAttrs
  {
    /// <summary>
    /// The goods whose attributes are held; every definition reads it through its owner's Goods
    /// property.
    /// </summary>
    private IQIGoods _goods;

    /// <summary>
    /// Only one of these two lists is ever filled: _defList for goods whose GoodsType is not 2,
    /// _variants for GoodsType 2. Members built on Attributes therefore return null or do nothing
    /// for GoodsType 2.
    /// </summary>
    private IList<QIGoodsDADefinition> _defList=null;
    private IList<IQIGoods> _variants=null;

    public QIGoodsDistingAttrs(IQIGoods goods)
    {
      _goods=goods;
      // GoodsType picks which list is loaded; this container is handed to the helper, matching the
      // owner argument of the QIGoodsDADefinition constructor.
      if (goods.GoodsType==2)
        _variants=ShopUtils.GetVariants(goods);
      else
        _defList=QIGoodsDAHelper.GetGoodsDAList(this, goods);
    }

    /// <summary>
    /// Distinctive attributes of the goods (null for goods groups, goods.GoodsType==2).
    /// </summary>
    public IList<QIGoodsDADefinition> Attributes
    {
      get
      {
        return _defList;
      }
    }

    /// <summary>
    /// Returns independent attributes (ones without a parent and without children).
    /// </summary>
    public IList<QIGoodsDADefinition> IndependentAttributes
    {
      get
      {
        // With no attribute list, null is returned rather than an empty list.
        if (_defList==null) return null;

        IList<QIGoodsDADefinition> res=new List<QIGoodsDADefinition>();
        // Example: with A (no parent), B (parent A) and C (no parent), B is skipped as dependent,
        // A is dropped because B names it as parent, and only C is returned.
        for (int i=0; i < _defList.Count; i++)
        {
          QIGoodsDADefinition attr=_defList[i];
          QIGoodsDADefinition parent=attr.Parent;

          // Attributes that have a parent are dependent and never included.
          if (parent!=null) continue;

          // hasParent is set when some attribute names attr as its parent, so it marks a root that
          // has children; only roots with no children are kept.
          bool hasParent=false;

          // check whether it's assigned as a parent of other attributes
          for (int j=0; j < _defList.Count; j++)
          {
            QIGoodsDADefinition dad=_defList[j].Parent;
            if (dad!=null && dad.Equals(attr))
            {
              hasParent=true;
              break;
            }
          }

          if (!hasParent)
            res.Add(attr);
        }

        return res;
      }
    }

    /// <summary> Returns hierarchical structure of attributes founded in given linear list of attributes. The result has the same order than the original list
    /// (i.e. is possible to step through hierarchy bottom-up, row by row).
    ///  </summary>
    /// <remarks>
    /// Not the effective one.
    /// </remarks>
    public IList<IList<QIGoodsDADefinition>> OrderedAttributes
    {
      get
      {
        if (_defList==null) return null;

        // Works on a copy so that removing placed attributes leaves _defList intact; a fresh
        // structure is built on every read of the property.
        List<QIGoodsDADefinition> attrs=new List<QIGoodsDADefinition>(_defList);

        List<IList<QIGoodsDADefinition>> list=new List<IList<QIGoodsDADefinition>>();

        // 0. zparacuji vsechny top-level nody
        for (int i=attrs.Count - 1; i >= 0; i--)
        {
          QIGoodsDADefinition attr=attrs[i];
          QIGoodsDADefinition parent=attr.Parent;

          // add the attribute into separate row
          if (parent==null)
          {
            IList<QIGoodsDADefinition> row=new List<QIGoodsDADefinition>();
            row.Add(attr);
            list.Add(row);
            attrs.RemoveAt(i);
          }
        }

        // 1. zparacuji vsechny child nody, dokud bude co
        while (attrs.Count > 0)
        {          
          // 1a. nejdriv vsechny attrs, ktere maji rodice v nejspodnejsim listu
          // 1b. pak prohledavam vsechny listy od ty nejspodni a pokud je rodic atributu v nem, zaclenim atribut za rodice
          for (int i=attrs.Count - 1; i >= 0; i--)
          {
            QIGoodsDADefinition attr=attrs[i];
            QIGoodsDADefinition parent=attr.Parent;

            // hledam vertikalni list obsahujici rodice atributu
            for (int j=list.Count - 1; j >= 0; j--)
            {
              IList<QIGoodsDADefinition> row=list[j];

              if (row.Count==0) continue;

              bool found=false;
              // hledam pozici na osetrovane vrstve kam vlozit atribut
              for (int k=row.Count - 1; k >= 0; k--)
              {
                QIGoodsDADefinition prnt=row[k];
                if (prnt.Equals(parent))
                {
                  // vkladam za rodice, pokud je tam uz nejaky atribut, zakladam novou vrstvu
                  if (k==row.Count - 1)
                  {
                    row.Add(attr);
                  }
                  else
                  {
                    IList<QIGoodsDADefinition> newrow=new List<QIGoodsDADefinition>();
                    newrow.Add(attr);
                    list.Add(newrow);
                  }
                  attrs.RemoveAt(i);
                  found=true;
                  break;
                }
              }

              if (found)
                break;
            }
          }
        }

        // Roots were added from the end of the list backwards, so reversing restores their
        // original relative order while putting rows created later ahead of them.
        list.Reverse();
        return list;
      }
    }

    /// <summary>
    /// Adds child attributes of given attribute into given list (with deep also their children).
    /// </summary>
    public void GetChildrenAttributes(QIGoodsDADefinition attribute, bool deep, IList<QIGoodsDADefinition> childrenList)
    {
      // Each level is a linear scan of _defList; with deep it recurses into a child as soon as it
      // is found, so grandchildren follow their parent depth-first in childrenList.
      for (int i=0; i < _defList.Count; i++)
      {
        QIGoodsDADefinition attr=_defList[i];
        if (attr.Parent!=null && attribute.Equals(attr.Parent))
        {
          childrenList.Add(attr);
          if (deep) GetChildrenAttributes(attr, deep, childrenList);
        }
      }
    }

    public IQIGoods Goods
    {
      get
      {
        return _goods;
      }
    }

    /// <summary>
    /// Used only if Goods is of type QIGoodsGroup.
    /// </summary>
    public IList<IQIGoods> Variants
    {
      get
      {
        return _variants;
      }
    }


    /// <summary>
    /// Returns current values of all attributes.
    /// </summary>
    public IList<IQIGoodsDistingAttrValue> GetAttributesCurrentValues()
    {
      // Same as passing false: every attribute gets an entry, valid or not.
      return GetAttributesCurrentValues(false);
    }

    /// <summary>
    /// Returns current values of attributes; with validOnly only of attributes with a valid value.
    /// </summary>
    public IList<IQIGoodsDistingAttrValue> GetAttributesCurrentValues(bool validOnly)
    {
      // Returns null, not an empty list, when there are no attributes.
      if (Attributes==null || Attributes.Count==0)
        return null;

      IList<IQIGoodsDistingAttrValue> values=new List<IQIGoodsDistingAttrValue>();
      for (int i=0; i < Attributes.Count; i++)
      {
        QIGoodsDADefinition attr=Attributes[i];

        if (validOnly && !attr.ValidateCurrentValue())
          continue;

        // Each entry copies the definition's current value IC/U, attribute IC/U and text; the
        // attribute IC/U pair is what SetAttributesCurrentValues later matches on.
        IQIGoodsDistingAttrValue item=new QIGoodsDistingAttrValue(attr.CurrentValueIC, attr.CurrentValueU,
          attr.AttributeIC, attr.AttributeU, attr.CurrentValue);
        values.Add(item);
      }

      return values;
    }

    /// <summary>
    /// Nastavi hodnoty atributu.
    /// </summary>
    /// <param name="values">kolekce hodnot k nastaveni</param>
    public void SetAttributesCurrentValues(IList<IQIGoodsDistingAttrValue> values)
    {
      if (values==null || values.Count==0)
        return;

      // Values are applied in OrderedAttributes row order rather than list order. Each match is
      // set with resetChildren true, which resets the direct children of that attribute.
      IList<IList<QIGoodsDADefinition>> orderedAttributes=OrderedAttributes;

      for (int i=0; i < orderedAttributes.Count; i++)
      {
        IList<QIGoodsDADefinition> list=orderedAttributes[i];
        for (int j=0; j < list.Count; j++)
        {
          QIGoodsDADefinition da=list[j];
          for (int k=0; k < values.Count; k++)
          {
            IQIGoodsDistingAttrValue qvalue=values[k];
            // Entries for attributes not in the list are ignored; if several entries match one
            // attribute, each is applied in turn and the last one stays.
            if (da.AttributeIC==qvalue.AttributeIC && da.AttributeU==qvalue.AttributeU)
            {
              da.SetCurrentValue(qvalue.IC, qvalue.U, qvalue.Value, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// Validates whether user has covered all required attributes.
    /// </summary>
    /// <returns></returns>
    public bool ValidateCurrentValues()
    {
      // No attributes counts as valid; otherwise the first attribute failing ValidateCurrentValue,
      // hidden ones included, makes the whole set invalid.
      if (Attributes==null || Attributes.Count==0)
        return true;

      for (int i=0; i < Attributes.Count; i++)
      {
        QIGoodsDADefinition attr=Attributes[i];

        if (!attr.ValidateCurrentValue())
          return false;
      }

      return true;
    }

    /// <summary>
    /// Clears values of all attributes.
    /// </summary>
    public void ClearAllValues()
    {
      // Clears each attribute directly, without the setters, so no child-clearing cascade runs;
      // for GoodsType 2 nothing happens.
      if (Attributes!=null)
      {
        for (int i=0; i < Attributes.Count; i++)
        {
          QIGoodsDADefinition attr=Attributes[i];

          attr.ClearValues();
        }
      }
    }

  }
  #endregion

  #region QIGoodsDADefinition
  /// <summary>
  /// Represents one distincting attribute of goods.
  /// </summary>
  public class QIGoodsDADefinition
  {
    #region Constructor

    /// <summary>
    /// Only identifiers are stored here; parent, value lists and the current value are resolved
    /// lazily later. A parentIC of 0 means no parent.
    /// </summary>
    public QIGoodsDADefinition(QIGoodsDistingAttrs owner, long ic, int u, long attributeIC, int attributeU,
      string name, int inputValueType, long parentIC, int parentU, long defaultValueIC, int defaultValueU, bool hidden)
    {
      _owner=owner;

      _ic=ic;
      _u=u;
      AttributeIC=attributeIC;
      AttributeU=attributeU;
      Name=name;
      InputValueType=inputValueType;

      _parentIC=parentIC;
      _parentU=parentU;

      _defValueIC=defaultValueIC;
      _defValueU=defaultValueU;

      Hidden=hidden;
    }

    #endregion

    /// <summary>
    /// _ic/_u identify this definition within its owner's list and are what Equals and the parent
    /// lookup compare; AttributeIC/AttributeU select the values loaded for it.
    /// </summary>
    private long _ic;
    private int _u;

    public readonly long AttributeIC;
    public readonly int AttributeU;
    public readonly string Name;
    public readonly int InputValueType;
    public readonly bool Hidden;

    private long _parentIC;
    private int _parentU;
    /// <summary>
    /// Cached parent, set the first time the lookup in Parent finds a match.
    /// </summary>
    private QIGoodsDADefinition _parent=null;

    private long _defValueIC;
    private int _defValueU;

    private long _currentValueIC;
    private int _currentValueU;

    /// <summary>
    /// _allValues caches goods-specific values for InputValueType 2; _values is the current choice
    /// list after parent filtering and is nulled by ClearValues so it gets rebuilt; _lastValues is
    /// the list the edit control was last filled from.
    /// </summary>
    private IList<IQIGoodsDistingAttrValue> _allValues=null;
    private IList<IQIGoodsDistingAttrValue> _values=null;
    private string _currentValue=null;
    private IList<IQIGoodsDistingAttrValue> _lastValues=null;

    private QIGoodsDistingAttrs _owner;

    public IQIGoods Goods
    {
      get { return _owner.Goods; }
    }

    public QIGoodsDADefinition Parent
    {
      get
      {
        // A parentIC of 0 marks a root, so no lookup happens.
        if (_parentIC==0L)
          return null;

        lock (this)
        {
          if (_parent==null)
          {
            // Looks the parent up by its _ic/_u pair in the owner's list; if none matches, _parent
            // stays null and the search repeats on every call.
            IList<QIGoodsDADefinition> das=_owner.Attributes;
            for (int i=0; i < das.Count; i++)
            {
              QIGoodsDADefinition item=das[i];
              if (item._ic==_parentIC && item._u==_parentU)
              {
                _parent=item;
                break;
              }
            }
          }
        }

        return _parent;
      }
    }

    /// <summary>
    /// Checks the parent's current value and, with recursive, every ancestor up the chain; an
    /// attribute without a parent always counts as valid.
    /// </summary>
    public bool IsParentValid(bool recursive)
    {
      QIGoodsDADefinition parent=Parent;
      if (parent!=null)
      {
        if (!parent.ValidateCurrentValue())
          return false;

        if (recursive)
          return parent.IsParentValid(true);
      }

      return true;
    }

    /// <summary>
    /// Returns the default value of the attribute.
    /// </summary>
    public IQIGoodsDistingAttrValue DefaultValue
    {
      get
      {
        // Resolved through the helper from the stored default IC/U on every read.
        return QIGoodsDAHelper.getAttrValue(_defValueIC, _defValueU);
      }
    }

    /// <summary>
    /// Returns all attribute values except relation to parent.
    /// </summary>
    public IList<IQIGoodsDistingAttrValue> AllValues
    {
      get
      {
        // Only initValues fills _allValues, and only for InputValueType 2 with a Goods present;
        // for other types this stays null.
        if (_allValues==null)
          initValues();

        return _allValues;
      }
    }
    
    public IList<IQIGoodsDistingAttrValue> Values
    {
      get
      {
        // initValues returns early while _values is set, so the list is recomputed only after
        // ClearValues has nulled it.
        initValues();
        return _values;
      }
    }


    /// <summary> Inicializuje atributy s ohledem na propojeni s parentem </summary>
    private void initValues()
    {
      lock (this)
      {
        if (_values!=null)
          return;

        // Types 0 and 1 take every value of the attribute; type 2 takes only the values tied to
        // the goods' distinctive attribute group value; any other type leaves _values null before
        // parent filtering.
        if (InputValueType==0 || InputValueType==1)
        { // mam vsechny hodnoty dostupny
          _values=QIGoodsDAHelper.getAllAttrValues(AttributeIC, AttributeU);
        }
        else if (InputValueType==2 && Goods!=null)
        {
          if (_allValues==null)
          {
            _allValues=QIGoodsDAHelper.getGoodsAttrValues(AttributeIC, AttributeU, Goods.DistingAttrGroupValueIC, Goods.DistingAttrGroupValueU);
          }
          _values=_allValues;
        }

        // With a parent, choices are cut to the values related to the parent's current value: no
        // related values gives null, no own list takes the related list as is, otherwise the
        // intersection is kept in relatedValues order, e.g. own [S, M, L] and related [L, S] give
        // [L, S].
        if (Parent!=null)
        { // definuj si moznosti dle aktualniho parenta
          IList<IQIGoodsDistingAttrValue> relatedValues=QIGoodsDAHelper.GetRelatedValues(AttributeIC, AttributeU, Parent.CurrentValueIC, Parent.CurrentValueU);
          if (relatedValues==null || relatedValues.Count==0)
            _values=null;
          else
          {
            if (_values==null)
            {
              _values=relatedValues;
            }
            else
            {
              if (relatedValues.Count>0) // linear search will do
              {
                IList<IQIGoodsDistingAttrValue> valuesX=new List<IQIGoodsDistingAttrValue>();

                for (int i=0; i < relatedValues.Count; i++)
                {
                  IQIGoodsDistingAttrValue qdavalue=relatedValues[i];
                  for (int j=0; j < _values.Count; j++)
                  {
                    IQIGoodsDistingAttrValue qdavalue2=_values[j];
                    if (qdavalue2.Equals(qdavalue))
                    {
                      valuesX.Add(qdavalue2);
                      break;
                    }
                  }
                }

                _values=valuesX;
              }
            }
          }
        }

        // A hidden attribute with a default takes that default outright; a visible one takes it
        // only when the default is among the current choices. SetCurrentValue(ic, u) here also
        // resets the direct children.
        IQIGoodsDistingAttrValue defValue=DefaultValue;
        if (defValue!=null && Hidden)
        {
          SetCurrentValue(defValue.IC, defValue.U);
          CurrentValue=defValue.Value;
        }
        else if (_defValueIC > 0 && _values!=null && _values.Count > 0)
        {
          for (int i=0; i < _values.Count; i++)
          {
            IQIGoodsDistingAttrValue item=_values[i];
            if (item.IC==_defValueIC && item.U==_defValueU)
            {
              SetCurrentValue(item.IC, item.U);
              CurrentValue=item.Value;
            }
          }
        }
      }
    }

    /// <summary>
    /// Holds the text of the value; the setter touches neither IC/U nor children.
    /// </summary>
    public string CurrentValue
    {
      get
      {
        return _currentValue;
      }
      set
      {
        _currentValue=value;
      }
    }

    public long CurrentValueIC
    {
      get
      {
        return _currentValueIC;
      }
      set
      {
        // Changing either IC or U clears all descendants' values deeply; assigning the same value
        // does nothing.
        if (_currentValueIC==value)
          return;

        _currentValueIC=value;
        ClearChildrenValues();
      }
    }

    public int CurrentValueU
    {
      get
      {
        return _currentValueU;
      }
      set
      {
        if (_currentValueU==value)
          return;

        _currentValueU=value;
        ClearChildrenValues();
      }
    }

    #region Value access

    /// <summary> Validates whether the current value is among posible values of the attribute.
    /// </summary>
    /// <returns></returns>
    public bool ValidateCurrentValue()
    {
      // Type 0 is free text and is valid when it has any non-whitespace character.
      if (InputValueType==0) // description item
      {
        if (CurrentValue==null)
          return false;

        return !string.IsNullOrEmpty(CurrentValue.Trim());
      }

      // A hidden attribute with a default counts as valid while no value IC is set.
      if (CurrentValueIC==0 && Hidden && DefaultValue!=null)
        return true;

      // Otherwise both identifier parts must be positive; membership in Values is not checked.
      return CurrentValueIC > 0 && CurrentValueU > 0;
    }

    public void SetCurrentValue(IQIGoodsDistingAttrValue value)
    {
      // Children are always reset after setting.
      SetCurrentValue(value.IC, value.U, value.Value, true);
    }

    /// <summary> Sets current value to be a value with given identifier. </summary>
    /// <param name="valueIC"></param>
    /// <param name="valueU"></param>
    public void SetCurrentValue(long valueIC, int valueU)
    {
      // Unlike the IC/U property setters, this resets only direct children (each of which resets
      // its own) and leaves the CurrentValue text unchanged.
      if (valueIC==_currentValueIC && valueU==_currentValueU)
        return;

      _currentValueIC=valueIC;
      _currentValueU=valueU;

      resetChildrenValues();
    }

    /// <summary> Sets current value to given value. For text attributes the identifier is cleared. </summary>
    /// <param name="value"></param>
    public void SetCurrentValue(long valueIC, int valueU, string value, bool resetChildren)
    {
      if (valueIC==_currentValueIC && valueU==_currentValueU && value==_currentValue)
        return;

      // For free-text attributes the identifier is forced to 0/0, so only the text is kept.
      if (InputValueType==0) // description item
      {
        valueIC=0;
        valueU=0;
      }

      _currentValueIC=valueIC;
      _currentValueU=valueU;
      _currentValue=value;

      if (resetChildren)
        resetChildrenValues();
    }

    /// <summary>Resets (clears) values of affected attributes (goes deep through all children too).</summary>
    public void ClearChildrenValues()
    {
      ClearChildrenValues(true);
    }

    public void ClearChildrenValues(bool deep)
    {
      List<QIGoodsDADefinition> children=new List<QIGoodsDADefinition>();
      // Collects the children from the owner's list; with deep the whole subtree.
      _owner.GetChildrenAttributes(this, deep, children);

      for (int i=0; i < children.Count; i++)
      {
        children[i].ClearValues();
      }
    }

    /// <summary>
    /// Clears the choice list and the current value together; this method itself does not reach
    /// children.
    /// </summary>
    public void ClearValues()
    {
      lock (this)
      {
        _values=null;
        _currentValue=null;
        _currentValueIC=0;
        _currentValueU=0;
      }
    }

    /// <summary>
    /// Only direct children are reset here; each child's ResetValues resets its own children in
    /// turn, so the whole subtree is reached.
    /// </summary>
    private void resetChildrenValues()
    {
      List<QIGoodsDADefinition> children=new List<QIGoodsDADefinition>();
      _owner.GetChildrenAttributes(this, false, children);

      for (int i=0; i < children.Count; i++)
      {
        children[i].ResetValues();
      }
    }

    /// <summary>
    /// Resets values of this attribute.
    /// </summary>
    public void ResetValues()
    {
      lock (this)
      {
        // After clearing, reading Values rebuilds the list against the parent's current value; if
        // exactly one choice remains it is selected automatically, and the children are reset
        // again at the end so they follow the final value.
        ClearValues();
        IList<IQIGoodsDistingAttrValue> values=Values;
        if (values!=null && values.Count==1)
        {
          IQIGoodsDistingAttrValue value=values[0];
          SetCurrentValue(value.IC, value.U, value.Value, true);
        }
        resetChildrenValues();
      }
    }

    #endregion

    #region UI

    /// <summary>
    /// Vraci label a value pro zadavani hodnoty pro zadany atribut. Hodnotu vraci v CurrentValue. Pokud je Hidden, vraci null,null.
    /// </summary>
    public void GetEditControl(TokenInfo tokenInfo, out Control label, out Control valueField, out QIDataType dataType)
    {
      // The choice list is built first so defaults are applied before any control exists. Hidden
      // attributes return null controls with data type TEXT.
      initValues();

      dataType=QIDataType.TEXT;

      label=null;
      valueField=null;

      if (Hidden)
        return;

      string labelString=this.Name;

      // The UI text keyed "AttributeIC,AttributeU" supplies the data type and, when Name is empty,
      // the label.
      string uiNameKey=string.Format("{0},{1}", AttributeIC, AttributeU);
      IQIUIText uiText=PortalController.Globalization.GetUIText(uiNameKey)
        as IQIUIText;

      if (uiText!=null) dataType=uiText.DataType;

      if (string.IsNullOrEmpty(labelString))
      {
        if (uiText!=null) labelString=uiText.Text;
      }

      // An optional LabelSeparator token property is appended to the label, e.g. "Size" becomes
      // "Size:".
      if (tokenInfo!=null && tokenInfo.HasProperty("LabelSeparator"))
        labelString=(labelString ?? string.Empty) + tokenInfo.GetPropertyValue("LabelSeparator");

      Label labelControl=new Label();
      labelControl.Text=labelString;
      labelControl.CssClass="Normal GoodsDistingAttrLabel";
      label=labelControl;

      // Free-text attributes get a text box with ID DA_{_ic}_{_u}, limited to 50 characters.
      if (InputValueType==0) // description item v products
      {
        TextBox tb=new TextBox();
        tb.ID=string.Format("DA_{0}_{1}", _ic, _u);
        tb.CssClass="Normal GoodsDistingAttrSelection";
        tb.MaxLength=50;
        tb.Text=CurrentValue;
        // The data type is copied to a local for the closure below.
        QIDataType QIDT=dataType;
        tb.TextChanged+=delegate (object sender, EventArgs e) {
          CurrentValue=tb.Text;
          // For numeric data types commas become dots, so "12,5" is stored as "12.5". Zeroing IC/U
          // afterwards clears all descendants when the identifier was not already 0.
          if (QIDT==QIDataType.INT || QIDT==QIDataType.FLOAT
            || QIDT==QIDataType.FLOAT4 || QIDT==QIDataType.MONEY)
            CurrentValue=tb.Text.Replace(",", ".");
          CurrentValueIC=0L;
          CurrentValueU=0;
        };
        
        // PreRender writes the current value back so changes made later in the request show up.
        tb.PreRender += delegate(object sender, EventArgs e)
        {
          tb.Text=CurrentValue;
        };

        valueField=tb;
      }
      else
      {
        ListControl ctl;

        string displayType="combobox";
        // DisplayType "radiobutton" or "radiobuttons" gives a radio list; any other value, or
        // none, gives a drop-down.
        if (tokenInfo.HasProperty("DisplayType"))
          displayType=tokenInfo.GetPropertyValue("DisplayType").ToLowerInvariant();

        if ("combobox".Equals(displayType))
          ctl=new DropDownList();
        else if ("radiobutton".Equals(displayType) || "radiobuttons".Equals(displayType))
          ctl=new RadioButtonList();
        else ctl=new DropDownList();

        ctl.ID=string.Format("DA_{0}_{1}", _ic, _u);
        // AutoPostBack sends each selection to the server, where dependent attributes are
        // narrowed.
        ctl.AutoPostBack=true;
        ctl.CssClass="Normal GoodsDistingAttrSelection";

        // Drop-downs get a placeholder item at index 0, which the change handler treats as
        // clearing the value.
        if (!(ctl is RadioButtonList))
          ctl.Items.Add(new ListItem(PortalController.Globalization.GetText("Text.SelectValue"), "- vyberte hodnotu -"));

        // When a list was rendered before, it is refilled from _lastValues so the control holds
        // the same items it was rendered with while the posted selection is handled.
        if (_lastValues!=null)
        {
          for (int i=0; i < _lastValues.Count; i++)
          {
            IQIGoodsDistingAttrValue value=_lastValues[i];
            ListItem li=new ListItem(string.IsNullOrEmpty(value.DisplayValue) ? value.Value
              : value.DisplayValue, value.Value);

            li.Attributes["title"]=li.Text;

            ctl.Items.Add(li);
          }

          if (!string.IsNullOrEmpty(CurrentValue))
            ctl.SelectedValue=CurrentValue;
        }

        else if (CurrentValueIC==0 && Values!=null && Values.Count==1)
        {
          SetCurrentValue(Values[0]);
        }


        ctl.SelectedIndexChanged+=delegate (object sender, EventArgs e) {
          // Index 0 clears IC/U and text.
          if (ctl.SelectedIndex==0)
          { // clear values
            SetCurrentValue(0, 0);
            CurrentValue=null;
          }
          else
          {
            string val=ctl.SelectedValue;
            // The selected text is matched against _lastValues, the list the control was filled
            // from, and its IC/U are set, which resets the direct children.
            for (int i=0; i < _lastValues.Count; i++)
            {
              IQIGoodsDistingAttrValue value=_lastValues[i];
              if (value.Value==val)
              {
                SetCurrentValue(value.IC, value.U);
                CurrentValue=val;
              }
            }
          }

          // A change event is raised after every selection change, clearing included.
          PortalController.Events.Invoke<IGoodsDistingAttrValueChangedEvent>(
            new GoodsDistingAttrValueChangedEvent(this));
        };

        ctl.PreRender+=delegate (object sender, EventArgs e) {
          // Items are rebuilt only when Values returns a different list object than was last
          // rendered, e.g. after a parent change nulled _values and it was rebuilt.
          if (_lastValues!=Values)
          {
            ctl.Items.Clear();
            _lastValues=Values;
            if (!(ctl is RadioButtonList))
            {
              ctl.Items.Add(new ListItem(PortalController.Globalization.GetText("Text.SelectValue"),
                "- vyberte hodnotu -"));
            }
            if (_lastValues!=null)
            {
              for (int i=0; i < _lastValues.Count; i++)
              {
                IQIGoodsDistingAttrValue value=_lastValues[i];
                ListItem li=new ListItem(string.IsNullOrEmpty(value.DisplayValue) ? value.Value
                  : value.DisplayValue, value.Value);
                ctl.Items.Add(li);
              }
            }

            if (!string.IsNullOrEmpty(CurrentValue))
              ctl.SelectedValue=CurrentValue;
          }

          // When only one item is left and some ancestor lacks a valid value, the control is
          // emptied and disabled.
          if (ctl.Items.Count==1 && !IsParentValid(true))
          { // pokud parent neni zvoleny, seznam se vyprazdni a zakaze
            ctl.Items.Clear();
            ctl.Enabled=false;
          }
        };

        valueField=ctl;
      }
    }

    /// <summary>
    /// Vraci label a value pro zobrazovani konkretni hodnoty zadaneho atributu.
    /// </summary>
    public void GetDisplayControl(TokenInfo tokenInfo, out Control label, out Control value)
    {
      // Hidden attributes produce no controls.
      if (Hidden)
      {
        label=null;
        value=null;
        return;
      }

      label=null;
      value=null;

      // ValueOnly omits the label and returns the value as a literal.
      bool valueOnly=TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("ValueOnly"));

      // The label is Name, or the globalized text keyed "AttributeIC,AttributeU" when Name is
      // empty.
      string languageInvariantString=Name;
      if (string.IsNullOrEmpty(languageInvariantString))
        languageInvariantString=PortalController.Globalization.GetText(string.Format("{0},{1}",
          AttributeIC, AttributeU));

      if (tokenInfo!=null && tokenInfo.HasProperty("LabelSeparator"))
        languageInvariantString=(languageInvariantString ?? string.Empty) +
          tokenInfo.GetPropertyValue("LabelSeparator");

      if (!valueOnly)
      {
        Label labelControl=new Label();
        labelControl.Text=languageInvariantString;
        labelControl.CssClass="Normal GoodsDistingAttrLabel";
        label=labelControl;
      }

      Label valueControl=new Label();
      valueControl.CssClass="Normal GoodsDistingAttrValue";

      // Free-text values are HTML-encoded before display.
      if (InputValueType==0 || Hidden)
      {
        if (valueOnly)
        {
          LiteralControl literalValue=new LiteralControl();
          literalValue.Text=HttpUtility.HtmlEncode(CurrentValue);
          value=literalValue;
        }
        else
        {
          valueControl.Text=HttpUtility.HtmlEncode(CurrentValue);
        }
      }
      else if (Values!=null)
      {
        for (int i=0; i < Values.Count; i++)
        {
          IQIGoodsDistingAttrValue qvalue=Values[i];

          // Chosen values are shown by finding the entry with the current IC/U in Values and using
          // its display value, falling back to the raw value.
          if (qvalue.Equals(CurrentValueIC, CurrentValueU))
          {
            if (valueOnly)
            {
              LiteralControl literalValue=new LiteralControl();
              literalValue.Text=string.IsNullOrEmpty(qvalue.DisplayValue) ? qvalue.Value : qvalue.DisplayValue;
              value=literalValue;
            }
            else
            {
              valueControl.Text=string.IsNullOrEmpty(qvalue.DisplayValue) ? qvalue.Value : qvalue.DisplayValue;
            }
            break;
          }
        }
      }

      // When nothing matched, the empty value label is returned, so a visible attribute always
      // yields a value control.
      if (value==null)
        value=valueControl;
    }

    #endregion

    /// <summary>
    /// Identity is the _ic/_u pair, the same pair the parent lookup compares.
    /// </summary>
    public bool Equals(long ic, int u)
    {
      return _ic==ic && _u==u;
    }

    public bool Equals(QIGoodsDADefinition attr)
    {
      // Null never equals a definition.
      if (attr==null) return false;
      return _ic==attr._ic && _u==attr._u;
    }
  }
  #endregion
}
