using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

/// <summary>
/// Lists the fields and properties of one type that take part in data-contract serialization.
/// FieldInfos[i] pairs with FieldDataMembers[i], and PropertyInfos[i] with PropertyDataMembers[i].
/// The Initialize methods keep these pairs in step.
/// </summary>
internal sealed class MemberSerializationInfo
{
    private System.Type type;
    private bool hasDataContract;
    private System.Collections.Generic.IList<System.Runtime.Serialization.DataMemberAttribute> fieldDataMembers;
    private System.Collections.Generic.IList<System.Reflection.FieldInfo> fieldInfos;
    private System.Collections.Generic.IList<System.Reflection.PropertyInfo> propertyInfos;
    private System.Collections.Generic.IList<System.Runtime.Serialization.DataMemberAttribute> propertyDataMembers;

    public System.Collections.Generic.IList<System.Runtime.Serialization.DataMemberAttribute> GetFieldDataMembers()
    {
        return this.fieldDataMembers;
    }

    private void SetFieldDataMembers(System.Collections.Generic.IList<System.Runtime.Serialization.DataMemberAttribute> value)
    {
        this.fieldDataMembers = value;
    }

    public System.Collections.Generic.IList<System.Reflection.FieldInfo> GetFieldInfos()
    {
        return this.fieldInfos;
    }

    private void SetFieldInfos(System.Collections.Generic.IList<System.Reflection.FieldInfo> value)
    {
        this.fieldInfos = value;
    }

    public System.Collections.Generic.IList<System.Reflection.PropertyInfo> GetPropertyInfos()
    {
        return this.propertyInfos;
    }

    private void SetPropertyInfos(System.Collections.Generic.IList<System.Reflection.PropertyInfo> value)
    {
        this.propertyInfos = value;
    }

    public System.Collections.Generic.IList<System.Runtime.Serialization.DataMemberAttribute> GetPropertyDataMembers()
    {
        return this.propertyDataMembers;
    }

    private void SetPropertyDataMembers(System.Collections.Generic.IList<System.Runtime.Serialization.DataMemberAttribute> value)
    {
        this.propertyDataMembers = value;
    }

    public MemberSerializationInfo(System.Type type)
    {
        if (type == null) {
            throw new System.ArgumentNullException("type", "type cannot be null.");
        }
        this.type = type;
        // Only the type's own DataContractAttribute counts, since inherit is false. This flag must
        // be set before the two Initialize calls, which both read it.
        this.hasDataContract = type.GetCustomAttributes(typeof(System.Runtime.Serialization.DataContractAttribute), false).Length > 0;
        InitializeFields();
        InitializeProperties();
    }

    private void InitializeFields()
    {
        this.SetFieldDataMembers(new System.Collections.Generic.List<System.Runtime.Serialization.DataMemberAttribute>());
        this.SetFieldInfos(new System.Collections.Generic.List<System.Reflection.FieldInfo>());
        // With a data contract, non-public fields are scanned too, but IsFieldIncluded later keeps
        // only those carrying DataMember. Without one, every public instance field is kept unless
        // it is filtered out below.
        System.Reflection.FieldInfo[] fields = this.hasDataContract ? this.type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) : this.type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        System.Collections.Generic.IEnumerable<System.Reflection.FieldInfo> source = fields;
        System.Collections.Generic.IEnumerable<Pair<System.Reflection.FieldInfo, object[]>> withAttributes = source.Select(new Func<System.Reflection.FieldInfo, Pair<System.Reflection.FieldInfo, object[]>>(CreateFieldPair));
        System.Collections.Generic.IEnumerable<MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>> withDataMember = withAttributes.Select(new Func<Pair<System.Reflection.FieldInfo, object[]>, MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>>(AttachFieldDataMember));
        System.Collections.Generic.IEnumerable<MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>> serializable = withDataMember.Where(new Func<MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>, bool>(IsSerializableField));
        System.Collections.Generic.IEnumerable<InfoMemberPair<System.Reflection.FieldInfo, System.Runtime.Serialization.DataMemberAttribute>> members = serializable.Select(new Func<MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>, InfoMemberPair<System.Reflection.FieldInfo, System.Runtime.Serialization.DataMemberAttribute>>(ToFieldMember));
        foreach (InfoMemberPair<System.Reflection.FieldInfo, System.Runtime.Serialization.DataMemberAttribute> member in members.Where(new Func<InfoMemberPair<System.Reflection.FieldInfo, System.Runtime.Serialization.DataMemberAttribute>, bool>(this.IsFieldIncluded))) {
            System.Runtime.Serialization.DataMemberAttribute selected;
            System.Runtime.Serialization.DataMemberAttribute created;
            // This can only be null when the type has no data contract, because IsFieldIncluded
            // drops such members otherwise.
            if (member.GetMember() == null) {
                created = new System.Runtime.Serialization.DataMemberAttribute();
                created.EmitDefaultValue = true;
                created.IsRequired = false;
                selected = created;
            } else {
                selected = member.GetMember();
            }
            System.Runtime.Serialization.DataMemberAttribute dataMember = selected;
            // A null or empty Name falls back to the field's own name. The name is written into
            // the attribute instance held here.
            dataMember.Name = !System.String.IsNullOrEmpty(dataMember.Name) ? dataMember.Name : member.GetInfo().Name;
            GetFieldDataMembers().Add(dataMember);
            GetFieldInfos().Add(member.GetInfo());
        }
    }

    private void InitializeProperties()
    {
        this.SetPropertyInfos(new System.Collections.Generic.List<System.Reflection.PropertyInfo>());
        SetPropertyDataMembers(new System.Collections.Generic.List<System.Runtime.Serialization.DataMemberAttribute>());
        // Same visibility rule as for fields: non-public properties are scanned only under a data
        // contract.
        System.Reflection.PropertyInfo[] properties = hasDataContract ? type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) : type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> source = properties;
        System.Collections.Generic.IEnumerable<AttributePair<System.Reflection.PropertyInfo, object[]>> withAttributes = source.Select(new Func<System.Reflection.PropertyInfo, AttributePair<System.Reflection.PropertyInfo, object[]>>(CreatePropertyPair));
        System.Collections.Generic.IEnumerable<ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>> withDataMember = withAttributes.Select(new Func<AttributePair<System.Reflection.PropertyInfo, object[]>, ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>>(AttachPropertyDataMember));
        System.Collections.Generic.IEnumerable<ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>> serializable = withDataMember.Where(new Func<ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>, bool>(IsSerializableProperty));
        System.Collections.Generic.IEnumerable<InfoMemberPair<System.Reflection.PropertyInfo, System.Runtime.Serialization.DataMemberAttribute>> members = serializable.Select(new Func<ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>, InfoMemberPair<System.Reflection.PropertyInfo, System.Runtime.Serialization.DataMemberAttribute>>(ToPropertyMember));
        foreach (InfoMemberPair<System.Reflection.PropertyInfo, System.Runtime.Serialization.DataMemberAttribute> member in members.Where(new Func<InfoMemberPair<System.Reflection.PropertyInfo, System.Runtime.Serialization.DataMemberAttribute>, bool>(this.IsPropertyIncluded))) {
            System.Runtime.Serialization.DataMemberAttribute selected;
            System.Runtime.Serialization.DataMemberAttribute created;
            // Null only when the type has no data contract. The default then emits default values
            // and is not required.
            if (member.GetMember() == null) {
                created = new System.Runtime.Serialization.DataMemberAttribute();
                created.EmitDefaultValue = true;
                created.IsRequired = false;
                selected = created;
            } else {
                selected = member.GetMember();
            }
            System.Runtime.Serialization.DataMemberAttribute dataMember = selected;
            // A null or empty Name falls back to the property's own name.
            dataMember.Name = !System.String.IsNullOrEmpty(dataMember.Name) ? dataMember.Name : member.GetInfo().Name;
            GetPropertyDataMembers().Add(dataMember);
            GetPropertyInfos().Add(member.GetInfo());
        }
    }

    private static Pair<System.Reflection.FieldInfo, object[]> CreateFieldPair(System.Reflection.FieldInfo field)
    {
        return new Pair<System.Reflection.FieldInfo, object[]>(field, field.GetCustomAttributes(false));
    }

    private static MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute> AttachFieldDataMember(Pair<System.Reflection.FieldInfo, object[]> pair)
    {
        // Only the first DataMemberAttribute is used. Attributes inherited by the member are not
        // looked at, since inherit is false.
        return new MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>(pair, pair.GetSecond().OfType<System.Runtime.Serialization.DataMemberAttribute>().FirstOrDefault());
    }

    private static bool IsSerializableField(MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute> pair)
    {
        // const (literal) fields are never serialized, whatever attributes they carry.
        if (!pair.GetOuter().GetFirst().IsLiteral) {
            return pair.GetOuter().GetSecond().OfType<System.Runtime.Serialization.IgnoreDataMemberAttribute>().Count() == 0;
        }
        return false;
    }

    private static InfoMemberPair<System.Reflection.FieldInfo, System.Runtime.Serialization.DataMemberAttribute> ToFieldMember(MemberPair<Pair<System.Reflection.FieldInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute> pair)
    {
        System.Reflection.FieldInfo field = pair.GetOuter().GetFirst();
        return new InfoMemberPair<System.Reflection.FieldInfo, System.Runtime.Serialization.DataMemberAttribute>(field, pair.GetMember());
    }

    private bool IsFieldIncluded(InfoMemberPair<System.Reflection.FieldInfo, System.Runtime.Serialization.DataMemberAttribute> member)
    {
        if (this.hasDataContract) {
            return member.GetMember() != null;
        }
        return true;
    }

    private static AttributePair<System.Reflection.PropertyInfo, object[]> CreatePropertyPair(System.Reflection.PropertyInfo property)
    {
        return new AttributePair<System.Reflection.PropertyInfo, object[]>(property, property.GetCustomAttributes(false));
    }

    private static ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute> AttachPropertyDataMember(AttributePair<System.Reflection.PropertyInfo, object[]> pair)
    {
        return new ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute>(pair, pair.GetAttribute().OfType<System.Runtime.Serialization.DataMemberAttribute>().FirstOrDefault());
    }

    private static bool IsSerializableProperty(ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute> pair)
    {
        // A property needs both a getter and a setter. Get-only or set-only properties are skipped
        // even when marked DataMember.
        if (pair.GetOuterLink().GetParameter().CanRead) {
            if (pair.GetOuterLink().GetParameter().CanWrite) {
                return pair.GetOuterLink().GetAttribute().OfType<System.Runtime.Serialization.IgnoreDataMemberAttribute>().Count() == 0;
            }
        }
        return false;
    }

    private static InfoMemberPair<System.Reflection.PropertyInfo, System.Runtime.Serialization.DataMemberAttribute> ToPropertyMember(ChainedPair<AttributePair<System.Reflection.PropertyInfo, object[]>, System.Runtime.Serialization.DataMemberAttribute> pair)
    {
        System.Reflection.PropertyInfo property = pair.GetOuterLink().GetParameter();
        return new InfoMemberPair<System.Reflection.PropertyInfo, System.Runtime.Serialization.DataMemberAttribute>(property, pair.GetInnerMember());
    }

    private bool IsPropertyIncluded(InfoMemberPair<System.Reflection.PropertyInfo, System.Runtime.Serialization.DataMemberAttribute> member)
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
