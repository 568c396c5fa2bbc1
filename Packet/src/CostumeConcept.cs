using System.Collections.Generic;

/// <summary>
/// Set of concept tags for a costume; duplicates collapse.
/// </summary>
public class CostumeConcept
{
    HashSet<string> concept;

    public CostumeConcept()
    {
        concept = new HashSet<string>();
    }
    
    public CostumeConcept(List<string> concept)
        : this(new HashSet<string>(concept))
    {
    }

    /// <summary>
    /// Keeps the given set itself, not a copy. Later changes to that set show here, and GetConcept
    /// hands out the same live set.
    /// </summary>
    public CostumeConcept(HashSet<string> concept)
    {
        this.concept = concept;
    }
    
    /// <summary>
    /// A null original yields an empty set.
    /// </summary>
    public CostumeConcept(CostumeConcept original)
    {
        if (original != null)
        {
            concept = new HashSet<string>(original.concept);
        }
        else
        {
            concept = new HashSet<string>();
        }
    }

    public int ConceptCount
    {
        get
        {
            return concept.Count;
        }
    }

    public bool ContainConcept(string option)
    {
        return concept.Contains(option);
    }

    public bool AddConcept(string option)
    {
        return concept.Add(option);
    }

    public bool RemoveConcept(string option)
    {
        return concept.Remove(option);
    }

    public HashSet<string> GetConcept()
    {
        return concept;
    }

    public List<string> GetConceptAsList()
    {
        return new List<string>(concept);
    }

    public void Clear()
    {
        concept.Clear();
    }

    // 일부 data에 concept가 null 상태로 들어있을 수 있는 가능성이 있어 이를 보정 하는 의미로 이런 코드 작성.
    // costumeTypeTag.concepts == concepts 와 같은지 체크하는 구문이 있는 부분은 null도 커버 해야 하기 때문에 이와 같이 concepts == null 도 equals 로 체크하게 됨.
    public bool CheckEquals(CostumeConcept other)
    {
        // Same reference, including both null through this operator.
        if (this == other)
        {
            return true;
        }

        // A null other counts as equal only when this set is empty, so null and empty concepts
        // compare alike.
        if (other == null)
        {
            return concept.Count == 0;
        }

        if (!concept.SetEquals(other.concept))
        {
            return false;
        }
        return true;
    }
}
