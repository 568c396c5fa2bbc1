/*
 * Pairs a wear type with a set of tag strings. Adding or removing a tag requires `Type` to be set,
 * and `Clear` unsets it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

// 상의, 하의, 원피스.. 등 착용하는 종류 + 해당 tag list
public class CostumeTypeTag
{
    public CostumeTypeTag()
    {
        tag = new HashSet<string>();
    }

    public CostumeTypeTag(string type, List<string> tag) : this(type, new HashSet<string>(tag)) { }

    public CostumeTypeTag(string type, HashSet<string> tag)
    {
        this.Type = type;
        // Stores the given set itself, so later changes to it show up here.
        this.tag = tag;
    }

    public CostumeTypeTag(CostumeTypeTag original)
    {
        if (original != null)
        {
            this.Type = original.Type;
            // Copies the set, so editing this instance leaves the original unchanged. A null
            // original gives no type and an empty set.
            this.tag = new HashSet<string>(original.tag);
        }
        else
        {
            this.Type = null;
            this.tag = new HashSet<string>();
        }
    }

    public string Type { get; set; }
    public int TagCount
    {
        get { return tag.Count; }
    }

    // tag
    HashSet<string> tag;

    #region method
    public bool ContainTag(string option)
    {
        return tag.Contains(option);
    }

    public bool AddTag(string option)
    {
        // Throws when `Type` is null, so the type must be set first, including after `Clear`.
        if (this.Type == null) throw new Exception("set type before adding tag");
        return tag.Add(option);
    }

    public bool RemoveTag(string option)
    {
        if (this.Type == null) throw new Exception("set type before adding tag");
        return tag.Remove(option);
    }

    public HashSet<string> GetTag()
    {
        return tag;
    }

    public List<string> GetTagAsList()
    {
        // Returns a new list in the set's enumeration order.
        return new List<string>(tag);
    }

    public void Clear()
    {
        this.Type = null;
        this.tag.Clear();
    }

    public bool CheckEquals(CostumeTypeTag other)
    {
        if (this == other)
            return true;
        // A null other, or one with no type, counts as equal only when this has no type either,
        // whatever the tags. For example, untyped {a} compared with null gives true.
        if (other == null || other.Type == null)
            return this.Type == null;
        if (!string.Equals(this.Type, other.Type))
            return false;
        if (!this.tag.SetEquals(other.tag))
            return false;

        return true;
    }
    #endregion
}
