/*
 * A stack of panels with lookups by type or predicate and removal from any depth. Enumeration goes
 * from the top panel down, so the Get, Find and Contains methods see the topmost match first.
 * PopAndPeek reports the removed panel, the new top, and whether the removal was at the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PanelStack : IEnumerable
{
    public class PopAndPeekResult
    {
        public bool         isPopAtTop;
        public PanelContext poppedContext;
        public PanelContext peekedContext;
        public PopAndPeekResult (bool isPopAtTop, PanelContext poppedContext, PanelContext peekedContext)
        {
            this.isPopAtTop     = isPopAtTop;
            this.poppedContext  = poppedContext;
            this.peekedContext  = peekedContext;
        }
    }

    /// <summary>
    /// A reusable buffer for GetAllPanelContextsInStack; it is not part of the stack's contents.
    /// </summary>
    private Stack<PanelContext>     container = new Stack<PanelContext>();
    private List<PanelContext>      allPanelList = new List<PanelContext>();

    public int Count
    {
        get
        {
            return this.container.Count;
        }
    }

    public void Clear()
    {
        // Empties only the stack; allPanelList keeps its old entries until the next
        // GetAllPanelContextsInStack call.
        this.container.Clear();
    }

    public void Push(PanelContext panelContext)
    {
        this.container.Push(panelContext);
    }

    public PanelContext Peek()
    {
        // Returns null on an empty stack instead of throwing, as Stack.Peek would.
        return this.container.Count > 0 ? this.container.Peek() : null;
    }

    public PopAndPeekResult PopAndPeek(PanelContext panelContext = null)
    {
        // With no argument, the top is popped; Stack.Pop throws on an empty stack, so callers need
        // at least one panel. isPopAtTop is then always true.
        if (panelContext == null)
        {
            return new PopAndPeekResult(true, this.container.Pop(), this.Peek());
        }
        
        var result = this.container.RemoveAndPeek(panelContext);
        // Returns null when RemoveAndPeek reports nothing removed. isPopAtTop is true only when
        // the removed panel was at depth 0.
        return result == null ? null : new PopAndPeekResult((result.depth == 0), result.removed, result.peeked);
    }

    public PopAndPeekResult PopAndPeek<T>()
    {
        // Removes the first panel that is a T and reports it like the overload above.
        var result = this.container.RemoveAndPeek((PanelContext elem) => elem is T);
        return result == null ? null : new PopAndPeekResult((result.depth == 0), result.removed, result.peeked);
    }

    public PanelContext Pop(PanelContext panelContext = null)
    {
        var result = this.PopAndPeek(panelContext);
        // Returns null when the requested panel is not found.
        return result == null ? null : result.poppedContext;
    }

    public bool Contains<T>()
    {
        foreach (PanelContext context in this.container)
        {
            if (context is T)
            {
                return true;
            }
        }

        return false;
    }

    public PanelContext Get<T>()
    {
        foreach(PanelContext context in this.container)
        {
            if (context is T)
            {
                // Returns the topmost panel of type T, or null.
                return context;
            }
        }
        return null;
    }

    public PanelContext Find(Func<PanelContext, bool> checkFunc)
    {
        foreach (PanelContext context in this.container)
        {
            if (checkFunc(context))
            {
                return context;
            }
        }

        return null;
    }

    public void Log()
    {
        StringBuilder sb = new StringBuilder();
        foreach(PanelContext context in this.container)
        {
            // Active and enabled panels get one colour tag and the others a different one, and
            // each entry is preceded by an arrow.
            if(context.isActiveAndEnabled)
            {
                sb.Append("<color=yellow>");
            }
            else
            {
                sb.Append("<color=#ffd800>");
            }
            sb.Append(" > ");
            sb.Append(context.GetType().ToString());
            sb.Append("</color>");
        }
    }

    public IEnumerator GetEnumerator()
    {
        return this.container.GetEnumerator();
    }
    
    public List<PanelContext> GetAllPanelContextsInStack()
    {
        // The same list instance is cleared and refilled on each call, ordered from top to bottom,
        // so a list returned earlier changes when this is called again.
        this.allPanelList.Clear();
        foreach(PanelContext context in this.container)
        {
            allPanelList.Add(context);
        }
        return this.allPanelList;
    }
}
