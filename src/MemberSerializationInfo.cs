/*
 * Builds, for one type, the lists of instance fields and properties that data-contract
 * serialization would use, each paired with a DataMemberAttribute that carries the serialized
 * name. The constructor first checks whether the type itself carries DataContractAttribute, then
 * fills the field lists and then the property lists. Each pass runs the reflected members through
 * a LINQ chain: read their attributes, take the first DataMemberAttribute, drop unsuitable or
 * ignored members, and, under a data contract, keep only marked members. The info list and
 * attribute list of each kind are filled together, so the same index in both refers to the same
 * member.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

internal sealed class MemberSerializationInfo
{
    private Type type;
    private bool hasDataContract;
    /// <summary>
    /// Kept in step with fieldInfos: entry i is the attribute for field i. Both are filled only by
    /// InitializeFields.
    /// </summary>
    private IList<DataMemberAttribute> fieldDataMembers;
    private IList<FieldInfo> fieldInfos;
    /// <summary>
    /// Kept in step with propertyDataMembers in the same way as the two field lists.
    /// </summary>
    private IList<PropertyInfo> propertyInfos;
    private IList<DataMemberAttribute> propertyDataMembers;

    public IList<DataMemberAttribute> GetFieldDataMembers()
    {
        return this.fieldDataMembers;
    }

    private void SetFieldDataMembers(IList<DataMemberAttribute> value)
    {
        this.fieldDataMembers = value;
    }

    public IList<FieldInfo> GetFieldInfos()
    {
        return this.fieldInfos;
    }

    private void SetFieldInfos(IList<FieldInfo> value)
    {
        this.fieldInfos = value;
    }

    public IList<PropertyInfo> GetPropertyInfos()
    {
        return this.propertyInfos;
    }

    private void SetPropertyInfos(IList<PropertyInfo> value)
    {
        this.propertyInfos = value;
    }

    public IList<DataMemberAttribute> GetPropertyDataMembers()
    {
        return this.propertyDataMembers;
    }

    private void SetPropertyDataMembers(IList<DataMemberAttribute> value)
    {
        this.propertyDataMembers = value;
    }

    public MemberSerializationInfo(Type type)
    {
        if (type == null) {
            throw new ArgumentNullException("type", "type cannot be null.");
        }
        this.type = type;
        // Passing false means only an attribute declared on this type counts, not one on a base
        // type. The flag decides both whether non-public members are read and whether unmarked
        // members are dropped, so it must be set before the two initializers run.
        this.hasDataContract = type.GetCustomAttributes(typeof(DataContractAttribute), false).Length > 0;
        InitializeFields();
        InitializeProperties();
    }

    private void InitializeFields()
    {
        this.SetFieldDataMembers(new List<DataMemberAttribute>());
        this.SetFieldInfos(new List<FieldInfo>());
        // BindingFlags.Instance leaves out static fields. With a data contract, private fields are
        // also candidates, because marking decides inclusion there.
        FieldInfo[] fields = this.hasDataContract ? this.type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : this.type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        // The query is lazy; attributes are read only as the foreach below enumerates it.
        IEnumerable<InfoMemberPair<FieldInfo, DataMemberAttribute>> members = fields.Select(CreateFieldPair).Select(AttachFieldDataMember).Where(IsSerializableField).Select(ToFieldMember);
        foreach (InfoMemberPair<FieldInfo, DataMemberAttribute> member in members.Where(this.IsFieldIncluded)) {
            DataMemberAttribute dataMember = member.GetMember();
            // A null attribute can reach here only when the type has no data contract, since
            // IsFieldIncluded rejects nulls otherwise. A fresh attribute stands in with
            // EmitDefaultValue true and IsRequired false.
            if (dataMember == null) {
                dataMember = new DataMemberAttribute();
                dataMember.EmitDefaultValue = true;
                dataMember.IsRequired = false;
            }
            // An empty or missing name falls back to the field name. For example, [DataMember] on
            // a field "count" gets the name "count", while [DataMember(Name = "c")] keeps "c".
            dataMember.Name = !String.IsNullOrEmpty(dataMember.Name) ? dataMember.Name : member.GetInfo().Name;
            GetFieldDataMembers().Add(dataMember);
            GetFieldInfos().Add(member.GetInfo());
        }
    }

    private void InitializeProperties()
    {
        this.SetPropertyInfos(new List<PropertyInfo>());
        SetPropertyDataMembers(new List<DataMemberAttribute>());
        // Same member selection as for fields: non-public properties are read only under a data
        // contract.
        PropertyInfo[] properties = hasDataContract ? type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        IEnumerable<InfoMemberPair<PropertyInfo, DataMemberAttribute>> members = properties.Select(CreatePropertyPair).Select(AttachPropertyDataMember).Where(IsSerializableProperty).Select(ToPropertyMember);
        foreach (InfoMemberPair<PropertyInfo, DataMemberAttribute> member in members.Where(this.IsPropertyIncluded)) {
            DataMemberAttribute dataMember = member.GetMember();
            if (dataMember == null) {
                dataMember = new DataMemberAttribute();
                dataMember.EmitDefaultValue = true;
                dataMember.IsRequired = false;
            }
            // Same naming rule as fields: a property "Total" with no Name set is recorded as
            // "Total".
            dataMember.Name = !String.IsNullOrEmpty(dataMember.Name) ? dataMember.Name : member.GetInfo().Name;
            GetPropertyDataMembers().Add(dataMember);
            GetPropertyInfos().Add(member.GetInfo());
        }
    }

    private static Pair<FieldInfo, object[]> CreateFieldPair(FieldInfo field)
    {
        return new Pair<FieldInfo, object[]>(field, field.GetCustomAttributes(false));
    }

    private static MemberPair<Pair<FieldInfo, object[]>, DataMemberAttribute> AttachFieldDataMember(Pair<FieldInfo, object[]> pair)
    {
        // FirstOrDefault yields null when the field has no DataMemberAttribute, and the chain
        // carries that null forward.
        return new MemberPair<Pair<FieldInfo, object[]>, DataMemberAttribute>(pair, pair.GetSecond().OfType<DataMemberAttribute>().FirstOrDefault());
    }

    private static bool IsSerializableField(MemberPair<Pair<FieldInfo, object[]>, DataMemberAttribute> pair)
    {
        // Const fields (IsLiteral) are never serialized, and neither is any field marked
        // IgnoreDataMember, whether or not it also has DataMember.
        if (!pair.GetOuter().GetFirst().IsLiteral) {
            return pair.GetOuter().GetSecond().OfType<IgnoreDataMemberAttribute>().Count() == 0;
        }
        return false;
    }

    private static InfoMemberPair<FieldInfo, DataMemberAttribute> ToFieldMember(MemberPair<Pair<FieldInfo, object[]>, DataMemberAttribute> pair)
    {
        FieldInfo field = pair.GetOuter().GetFirst();
        return new InfoMemberPair<FieldInfo, DataMemberAttribute>(field, pair.GetMember());
    }

    /// <summary>
    /// Under a data contract only members with DataMemberAttribute are kept; without one, every
    /// field that passed IsSerializableField is kept.
    /// </summary>
    private bool IsFieldIncluded(InfoMemberPair<FieldInfo, DataMemberAttribute> member)
    {
        if (this.hasDataContract) {
            return member.GetMember() != null;
        }
        return true;
    }

    private static AttributePair<PropertyInfo, object[]> CreatePropertyPair(PropertyInfo property)
    {
        return new AttributePair<PropertyInfo, object[]>(property, property.GetCustomAttributes(false));
    }

    private static ChainedPair<AttributePair<PropertyInfo, object[]>, DataMemberAttribute> AttachPropertyDataMember(AttributePair<PropertyInfo, object[]> pair)
    {
        return new ChainedPair<AttributePair<PropertyInfo, object[]>, DataMemberAttribute>(pair, pair.GetAttribute().OfType<DataMemberAttribute>().FirstOrDefault());
    }

    private static bool IsSerializableProperty(ChainedPair<AttributePair<PropertyInfo, object[]>, DataMemberAttribute> pair)
    {
        // A property needs both a getter and a setter; read-only and write-only properties are
        // dropped before the ignore check.
        if (pair.GetOuterLink().GetParameter().CanRead) {
            if (pair.GetOuterLink().GetParameter().CanWrite) {
                return pair.GetOuterLink().GetAttribute().OfType<IgnoreDataMemberAttribute>().Count() == 0;
            }
        }
        return false;
    }

    private static InfoMemberPair<PropertyInfo, DataMemberAttribute> ToPropertyMember(ChainedPair<AttributePair<PropertyInfo, object[]>, DataMemberAttribute> pair)
    {
        PropertyInfo property = pair.GetOuterLink().GetParameter();
        return new InfoMemberPair<PropertyInfo, DataMemberAttribute>(property, pair.GetInnerMember());
    }

    private bool IsPropertyIncluded(InfoMemberPair<PropertyInfo, DataMemberAttribute> member)
    {
        if (this.hasDataContract) {
            return member.GetMember() != null;
        }
        return true;
    }
}

/// <summary>
/// Two values held together. The pairs below name the same two values after the role they play
/// in MemberSerializationInfo's queries.
/// </summary>
internal class Pair<TFirst, TSecond>
{
    private TFirst first;
    private TSecond second;

    public Pair(TFirst first, TSecond second)
    {
        this.first = first;
        this.second = second;
    }

    public TFirst GetFirst()
    {
        return this.first;
    }

    public TSecond GetSecond()
    {
        return this.second;
    }
}

/// <summary>
/// In the field chain, the outer value is the field with its attribute array and the member is its
/// DataMemberAttribute or null.
/// </summary>
internal sealed class MemberPair<TOuter, TMember> : Pair<TOuter, TMember>
{
    public MemberPair(TOuter outer, TMember member) : base(outer, member)
    {
    }

    public TOuter GetOuter()
    {
        return this.GetFirst();
    }

    public TMember GetMember()
    {
        return this.GetSecond();
    }
}

/// <summary>
/// In the property chain, holds a property with the raw attribute array it carries.
/// </summary>
internal sealed class AttributePair<TParameter, TAttribute> : Pair<TParameter, TAttribute>
{
    public AttributePair(TParameter parameter, TAttribute attribute) : base(parameter, attribute)
    {
    }

    public TParameter GetParameter()
    {
        return this.GetFirst();
    }

    public TAttribute GetAttribute()
    {
        return this.GetSecond();
    }
}

/// <summary>
/// Property counterpart of MemberPair: the outer link is the property-and-attributes pair, the
/// inner member is the DataMemberAttribute or null.
/// </summary>
internal sealed class ChainedPair<TOuterLink, TInnerMember> : Pair<TOuterLink, TInnerMember>
{
    public ChainedPair(TOuterLink outerLink, TInnerMember innerMember) : base(outerLink, innerMember)
    {
    }

    public TOuterLink GetOuterLink()
    {
        return this.GetFirst();
    }

    public TInnerMember GetInnerMember()
    {
        return this.GetSecond();
    }
}

/// <summary>
/// Final shape of both chains: the field or property together with its DataMemberAttribute, which
/// is null when none was found.
/// </summary>
internal sealed class InfoMemberPair<TInfo, TMember> : Pair<TInfo, TMember>
{
    public InfoMemberPair(TInfo info, TMember member) : base(info, member)
    {
    }

    public TInfo GetInfo()
    {
        return this.GetFirst();
    }

    public TMember GetMember()
    {
        return this.GetSecond();
    }
}
