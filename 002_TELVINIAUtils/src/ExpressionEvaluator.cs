/*
 * Evaluates infix expressions over numbers, strings, booleans, dates and named variables. Parse
 * splits the text into Symbol tokens with a character state machine, Infix2Postfix reorders them
 * by precedence into postfix order, and EvaluatePostfix runs that list on a stack, calling
 * Evaluate for each binary operator and EvaluateFunction for each function call. The call order is
 * Parse, then Infix2Postfix (the string constructor does both), then optionally Variables, then
 * EvaluatePostfix, then Result or Error. Postfix lists are kept in a static cache keyed by the
 * expression text and shared by all instances under one static lock, so a repeated expression
 * skips tokenizing and conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace TELVINIA.Utils
{
    /// <summary>
    /// Only the static cache is locked; the per-instance token lists, result and error fields are
    /// changed without any locking.
    /// </summary>
    public class ExpressionEvaluator
    {
        /// <summary>
        /// Maps expression text, exactly as passed to Parse and before trimming, to the postfix
        /// list built for it. Because it is static, every instance sees entries stored by any
        /// other; all reads and writes happen under _syncLock.
        /// </summary>
        private static readonly Hashtable _equationCache = new Hashtable();

        /// <summary>
        /// Starting values and results
        /// </summary>
        protected EvaluateFunctionDelegate m_defaultFunctionEvaluation;
        /// <summary>
        /// Expression text as last given to Parse; Infix2Postfix uses it as the cache key and
        /// quotes it in its bracket error messages.
        /// </summary>
        protected string m_equationDef = "";
        /// <summary>
        /// Set when an operator or function returns an Error symbol during EvaluatePostfix; cleared
        /// at the start of each evaluation and of each uncached parse.
        /// </summary>
        protected bool m_bError = false;
        /// <summary>
        /// EvaluatePostfix clears only m_bError, so this keeps an older message until a new error
        /// or an uncached Parse overwrites it.
        /// </summary>
        protected string m_sErrorDescription = "None";
        /// <summary>
        /// Value of the last successful evaluation; it stays unchanged when evaluation stops on an
        /// error or ends with other than one symbol on the stack.
        /// </summary>
        protected object m_result = 0;
        /// <summary>
        /// Whole Symbol from the last successful evaluation, so its ValueType is available as well
        /// as its value; starts as a boxed 0.
        /// </summary>
        protected object resultSymbol = 0;

        /// <summary>
        /// lists
        /// </summary>
        protected List<Symbol> m_equation = new List<Symbol>();
        /// <summary>
        /// Tokens in evaluation order: values and variables come before the operators that use
        /// them, and a comma separates each extra function argument. After a cache hit this list
        /// comes from copyPostfix instead of being built from m_equation.
        /// </summary>
        protected List<Symbol> m_postfix = new List<Symbol>();

        /// <summary>
        /// Defaults
        /// </summary>
        private NumberFormatInfo _formatProvider = NumberFormatInfo.CurrentInfo;

        /// <summary>
        /// public methods
        /// </summary>
        public ExpressionEvaluator()
        {
            // default constructor
        }
        /// <summary>
        /// Parse must run first because Infix2Postfix reads both m_equation and the m_equationDef
        /// that Parse stores; a closing bracket without an opening one makes Infix2Postfix throw
        /// ExpressionException out of this constructor.
        /// </summary>
        public ExpressionEvaluator(string expression)
        {
            Parse(expression);
            Infix2Postfix();
        }

        #region Properties
        /// <summary>
        /// public properties
        /// </summary>
        public object Result
        {
            get
            {
                // The boxed type depends on the last step applied: arithmetic on two Number
                // operands gives decimal, ^ and the trigonometric and logarithmic functions give
                // double, len gives int, comparisons give bool.
                return m_result;
            }
        }
        public object ResultSymbol
        {
            get
            {
                return resultSymbol;
            }
        }
        public List<Symbol> Equation
        {
            get
            {
                // Returns a new list, so callers can't add or remove tokens. A cache hit in Parse
                // doesn't refill m_equation, so after one this shows the tokens from this
                // instance's last uncached parse, or none.
                return new List<Symbol>(m_equation);
            }
        }
        public List<Symbol> Postfix
        {
            get
            {
                // Same new-list rule as Equation, but this list is filled on every Parse, cached
                // or not.
                return new List<Symbol>(m_postfix);
            }
        }
        public EvaluateFunctionDelegate DefaultFunctionEvaluation
        {
            set
            {
                // Consulted by EvaluateFunction only for names its switch doesn't know. The
                // delegate's Symbol replaces the default result entirely, so if it returns
                // SymbolType Error, evaluation stops with that symbol's Name as the description.
                m_defaultFunctionEvaluation = value;
            }
        }
        public bool Error
        {
            get
            {
                return m_bError;
            }
        }
        public string ErrorDescription
        {
            get
            {
                return m_sErrorDescription;
            }
        }
        /// <summary>
        /// Decides the decimal separator for numeric literals and for string values in toDecimal. A
        /// literal is always written with '.', which is swapped for NumberDecimalSeparator before
        /// parsing, so under a culture using ',' the text 3.5 still reads as 3.5. Defaults to the
        /// current culture when the instance is created.
        /// </summary>
        public NumberFormatInfo NumberFormat
        {
            get
            {
                return _formatProvider;
            }
            set
            {
                _formatProvider = value;
            }
        }
        public List<Symbol> Variables
        {
            get
            {
                List<Symbol> lst = new List<Symbol>();

                // Reads m_postfix rather than m_equation, so it works after cached and uncached
                // parses alike; duplicates are dropped through List.Contains, which uses Symbol's
                // own equality.
                foreach (Symbol sym in m_postfix)
                {
                    if (sym.SymbolType == SymbolTypes.Variable && !lst.Contains(sym))
                        lst.Add(sym);
                }

                return lst;
            }
            set
            {
                // Matches by Name against every Variable entry in m_postfix, so a name used
                // several times gets the value at each place. Names with no match are ignored, and
                // if the given list repeats a name the later entry wins.
                foreach (Symbol sym in value)
                {
                    for (int i = 0; i < m_postfix.Count; i++)
                    {
                        if (sym.Name == m_postfix[i].Name && m_postfix[i].SymbolType == SymbolTypes.Variable)
                        {
                            // ValueType is copied with Value because Evaluate and toDecimal branch
                            // on it: a variable left Undefined still reads as a number in
                            // toDecimal, but makes + concatenate text instead of adding.
                            Symbol postfixSymbol = m_postfix[i];
                            postfixSymbol.Value = sym.Value;
                            postfixSymbol.ValueType = sym.ValueType;
                            m_postfix[i] = postfixSymbol;
                        }
                    }
                }

            }
        }
        #endregion

        /// <summary>
        /// Guards _equationCache; it is static so all instances share one lock, and Infix2Postfix
        /// holds it for its whole conversion.
        /// </summary>
        private static object _syncLock = new object();

        /// <summary>
        /// Turns the character at i into one operator, bracket or comma symbol and appends it to
        /// m_equation. The two-character operators &amp;&amp;, ||, ==, &gt;=, &lt;=, &lt;&gt; and
        /// != become one symbol and i is moved onto their second character, so the caller's loop
        /// continues after it. Any character not recognised as a comma or bracket becomes an
        /// Operator.
        /// </summary>
        private void checkEquationChar(string equation, ref int i)
        {
            Symbol sym = new Symbol();
            // Positions are indexes into the trimmed text; ExprEndingPos ends up on the last
            // character consumed for this symbol.
            sym.ExprStartingPos = i;
            if (equation[i] == '&' && equation[i + 1] == '&' || equation[i] == '|' && equation[i + 1] == '|'
                || equation[i] == '=' && equation[i + 1] == '='
                || equation[i] == '>' && equation[i + 1] == '='
                || equation[i] == '<' && equation[i + 1] == '='
                || equation[i] == '<' && equation[i + 1] == '>'
                || (equation[i] == '!' && equation[i + 1] == '='))
            {
                // Calling ToString on the second char makes this string concatenation, giving e.g.
                // ">=" from '>' and '='; adding two chars would produce an integer sum instead.
                sym.Name = equation[i] + equation[i + 1].ToString();
                i++;
            }
            else
                sym.Name = equation[i].ToString();

            // Operators, brackets and commas carry no value of their own.
            sym.ValueType = SymbolValueTypes.Undefined;
            sym.Value = 0;

            // Every character not listed here, such as +, ^, = or an unknown #, becomes an
            // Operator; an unknown one fails only at evaluation, with the "Undefine operator"
            // error symbol from Evaluate.
            switch (sym.Name)
            {
                case ",":
                    sym.SymbolType = SymbolTypes.Comma;
                    break;
                case "(":
                case ")":
                    sym.SymbolType = SymbolTypes.Bracket;
                    break;
                default:
                    sym.SymbolType = SymbolTypes.Operator;
                    break;
            }
            sym.ExprEndingPos = i;
            this.m_equation.Add(sym);
        }

        #region Public interface Methods
        /// <summary>
        /// Parse infix equation
        /// </summary>
        /// <param name="equation">Infix equation to parse</param>
        public void Parse(string equation)
        {
            // Stored before the cache lookup so that Infix2Postfix keys the cache by the exact
            // text given, untrimmed.
            m_equationDef = equation;
            lock (_syncLock)
            {
                // On a hit, m_postfix gets a new list from copyPostfix with every variable reset
                // to Undefined and null; m_equation and the error fields keep what they held.
                // Infix2Postfix then returns at once because m_postfix isn't empty.
                if (_equationCache.Contains(equation))
                {
                    m_postfix = copyPostfix(_equationCache[equation] as List<Symbol>);
                    return;
                }
            }

            // 1 means between tokens, 2 inside a number literal, 3 inside a name, bracketed
            // variable or quoted string. A token ends when a character arrives that its state
            // doesn't accept, and that character is then handed to checkEquationChar in the same
            // iteration.
            int state = 1;

            // temp holds the text of the token being read and is cleared each time a token is
            // emitted or a new bracketed, @ or quoted token starts.
            StringBuilderCache.Use(temp =>
            {
                bool attribute = false; // $attributeName
                bool quotedString = false; // 'some string' or "some string"

                // Error state is reset only on this uncached path.
                m_bError = false;
                m_sErrorDescription = "None";

                // Clearing m_postfix here is what lets Infix2Postfix run again on a second Parse,
                // since it returns early while that list has items.
                m_equation.Clear();
                m_postfix.Clear();

                // Reassigning the captured parameter doesn't touch m_equationDef, so the cache key
                // keeps any outer whitespace while all positions refer to the trimmed text.
                equation = equation.Trim();

                // lastSym is the most recent emitted token, used only to decide whether a '-'
                // begins a negative literal; before any token exists it stays Symbol.Empty.
                Symbol lastSym = Symbol.Empty;
                Symbol workSym = null;

                for (int i = 0; i < equation.Length; i++)
                {

                    // States 2 and 3 emit workSym and set it back to null; single-character tokens
                    // go through checkEquationChar instead and leave workSym in place for the next
                    // token.
                    if (null == workSym)
                    {
                        workSym = new Symbol();
                        workSym.ExprStartingPos = i;
                    }

                    char ch = equation[i];
                    // Spaces and tabs are skipped in every state without ending a token, so 1 2
                    // reads as the number 12 and ab cd as the name abcd; bracketed names keep
                    // theirs because they are copied as one substring.
                    if (ch == ' ' || ch == '\t')
                    {
                        continue;
                    }	// no spaces,tabs
                    if (this.m_equation.Count > 0)
                        lastSym = (Symbol)this.m_equation[this.m_equation.Count - 1];

                    switch (state)
                    {
                        case 1:
                            // A '-' straight after an operator, a comma or '(' begins a negative
                            // literal, so 2*-3 gives the tokens 2, *, -3 rather than a
                            // subtraction.
                            if (ch == '-' &&
                                ((lastSym.SymbolType == SymbolTypes.Operator || lastSym.SymbolType == SymbolTypes.Comma)
                                || (lastSym.SymbolType == SymbolTypes.Bracket && lastSym.Name == "(")))
                            { //minus sin or - before value
                                state = 2;
                                temp.Append(ch);
                            }
                            else if (Char.IsNumber(ch))
                            {
                                state = 2;
                                temp.Append(ch);
                            }
                            else if (Char.IsLetter(ch) || ch == '_')
                            {
                                state = 3;
                                temp.Append(ch);
                            }
                            else if (equation[i] == '$')
                            {
                                attribute = true;
                                state = 3;
                            }
                            else if (ch == '[' || ch == '{')//[variable name]
                            {
                                // The returned index is used as the position of the closing
                                // bracket: the text between the brackets is copied, spaces
                                // included, and i jumps there so the for loop resumes after it;
                                // [unit price] becomes the variable "unit price".
                                int toIndex = Tools.FindMatchingBracket(equation, i);
                                temp.Clear();
                                temp.Append(equation, i + 1, toIndex - i - 1);
                                i = toIndex;
                                attribute = true;
                                state = 3;
                            }
                            else if (ch == '@')//@variable
                            {
                                // Letters, digits and '_' after '@' are read directly here; the
                                // i-- below steps back so the for loop's increment lands on the
                                // character after the name, which then closes the token in state
                                // 3.
                                ch = equation[++i];
                                temp.Clear();
                                while (Char.IsLetterOrDigit(ch) || ch == '_')
                                {
                                    temp.Append(ch);
                                    i++;
                                    ch = equation[i];
                                }
                                attribute = true;
                                i--;
                                state = 3;
                            }
                            else if (ch == '\'' || ch == '"')//some string
                            {
                                // Tools.GetQuotedString fills temp and i moves to the index it
                                // returns. quotedString later makes the token a String whatever
                                // its text, so 'true' stays the text true instead of a boolean.
                                state = 3;
                                temp.Clear();
                                i = Tools.GetQuotedString(equation, i, temp);
                                quotedString = true;
                            }
                            else
                            {
                                // Operators, brackets and commas are emitted immediately without
                                // using workSym.
                                checkEquationChar(equation, ref i);
                            }
                            break;
                        case 2:
                            // Digits and '.' extend the literal; letters neither extend nor end
                            // it, and any other character ends it.
                            if (Char.IsNumber(ch) || ch == '.') temp.Append(ch);
                            else if (!Char.IsLetter(ch))
                            {
                                state = 1;
                                workSym.Name = temp.ToString();
                                // The '.' is swapped for the NumberFormat separator and parsed
                                // with the same format, so 2.5 gives 2.5m under any culture; a
                                // lone '-', as in (-), makes decimal.Parse throw FormatException
                                // out of Parse.
                                workSym.Value = decimal.Parse(workSym.Name.Replace(".", _formatProvider.NumberDecimalSeparator), _formatProvider);
                                workSym.SymbolType = SymbolTypes.Value;
                                workSym.ValueType = SymbolValueTypes.Number;
                                workSym.ExprEndingPos = i;
                                this.m_equation.Add(workSym);
                                workSym = null;
                                // The character that ended the number hasn't been consumed yet, so
                                // it is handled here, in the same iteration, as an operator,
                                // bracket or comma.
                                checkEquationChar(equation, ref i);
                                temp.Clear();
                            }
                            break;
                        case 3:
                            // Names may hold letters, digits, '_' and '.', so a.b is read as one
                            // name.
                            if (Char.IsLetterOrDigit(ch) || ch == '_' || ch == '.')
                                temp.Append(ch);
                            else
                            {
                                state = 1;
                                workSym.Name = temp.ToString();

                                // Keywords are matched case-insensitively with the invariant
                                // culture, so AND, Or, TRUE and Null are all recognised.
                                string nameLower = workSym.Name.ToLowerInvariant();

                                workSym.ValueType = SymbolValueTypes.Undefined;
                                workSym.SymbolType = SymbolTypes.Value;
                                workSym.Value = 0;

                                // Keyword checks apply only to unquoted text. For names the order
                                // is and/or, then function, then the constants, then the variable
                                // flag, so $true and [pi] still give the constant rather than a
                                // variable.
                                if (!quotedString)
                                {
                                    if (nameLower == "and")
                                    {
                                        workSym.SymbolType = SymbolTypes.Operator;
                                        workSym.ValueType = SymbolValueTypes.Undefined;
                                        workSym.Name = "&&";
                                    }
                                    else if (nameLower == "or")
                                    {
                                        workSym.SymbolType = SymbolTypes.Operator;
                                        workSym.ValueType = SymbolValueTypes.Undefined;
                                        workSym.Name = "||";
                                    }
                                    else if (ch == '(')
                                        workSym.SymbolType = SymbolTypes.Function;
                                    else
                                    {
                                        if (nameLower == "null")
                                        {
                                            workSym.ValueType = SymbolValueTypes.Null;
                                            workSym.Value = null;
                                        }
                                        else if (nameLower == "dbnull")
                                        {
                                            workSym.ValueType = SymbolValueTypes.DBNull;
                                            workSym.Value = DBNull.Value;
                                        }
                                        else if (nameLower == "true")
                                        {
                                            workSym.ValueType = SymbolValueTypes.Boolean;
                                            workSym.Value = true;
                                        }
                                        else if (nameLower == "false")
                                        {
                                            workSym.ValueType = SymbolValueTypes.Boolean;
                                            workSym.Value = false;
                                        }
                                        else if (nameLower == "pi")
                                        {
                                            // pi and e are stored as double, not decimal;
                                            // toDecimal converts them through Convert.ToDecimal
                                            // when they meet decimal arithmetic.
                                            workSym.Value = System.Math.PI;
                                            workSym.ValueType = SymbolValueTypes.Number;
                                        }
                                        else if (nameLower == "e")
                                        {
                                            workSym.Value = System.Math.E;
                                            workSym.ValueType = SymbolValueTypes.Number;
                                        }
                                        else if (attribute)
                                        {
                                            workSym.SymbolType = SymbolTypes.Variable;
                                            attribute = false;
                                        }
                                        else
                                        {
                                            // An unquoted name that is neither keyword nor
                                            // variable becomes a String holding its own text, so x
                                            // + y yields the text xy.
                                            workSym.Value = temp.ToString();
                                            workSym.ValueType = SymbolValueTypes.String;
                                        }
                                    }
                                }
                                else
                                {
                                    workSym.Value = temp.ToString();
                                    workSym.ValueType = SymbolValueTypes.String;
                                    quotedString = false;
                                }
                                // ExprEndingPos is the index of the character that ended the name,
                                // which checkEquationChar consumes next.
                                workSym.ExprEndingPos = i;
                                this.m_equation.Add(workSym);
                                workSym = null;
                                checkEquationChar(equation, ref i);
                                temp.Clear();
                            }
                            break;
                    }
                }

                // A number, name or string still being read at the end of the text hasn't been
                // emitted because no terminating character came. The rules of states 2 and 3 are
                // repeated here without the function test, since nothing can follow the last
                // token.
                if (state > 1) // add last read symbol
                {
                    workSym.Name = temp.ToString();
                    if (state == 2)
                    {
                        workSym.Value = decimal.Parse(workSym.Name.Replace(".", _formatProvider.NumberDecimalSeparator), _formatProvider);
                        workSym.SymbolType = SymbolTypes.Value;
                        workSym.ValueType = SymbolValueTypes.Number;
                    }
                    else
                    {
                        workSym.Name = temp.ToString();

                        string nameLower = workSym.Name.ToLowerInvariant();

                        workSym.ValueType = SymbolValueTypes.Undefined;
                        workSym.SymbolType = SymbolTypes.Value;
                        workSym.Value = 0;

                        if (!quotedString)
                        {
                            if (nameLower == "and")
                            {
                                workSym.SymbolType = SymbolTypes.Operator;
                                workSym.ValueType = SymbolValueTypes.Undefined;
                                workSym.Name = "&&";
                            }
                            else if (nameLower == "or")
                            {
                                workSym.SymbolType = SymbolTypes.Operator;
                                workSym.ValueType = SymbolValueTypes.Undefined;
                                workSym.Name = "||";
                            }
                            else if (nameLower == "null")
                            {
                                workSym.ValueType = SymbolValueTypes.Null;
                                workSym.Value = null;
                            }
                            else if (nameLower == "dbnull")
                            {
                                workSym.ValueType = SymbolValueTypes.DBNull;
                                workSym.Value = DBNull.Value;
                            }
                            else if (nameLower == "true")
                            {
                                workSym.ValueType = SymbolValueTypes.Boolean;
                                workSym.Value = true;
                            }
                            else if (nameLower == "false")
                            {
                                workSym.ValueType = SymbolValueTypes.Boolean;
                                workSym.Value = false;
                            }
                            else if (nameLower == "pi")
                            {
                                workSym.Value = System.Math.PI;
                                workSym.ValueType = SymbolValueTypes.Number;
                            }
                            else if (nameLower == "e")
                            {
                                workSym.Value = System.Math.E;
                                workSym.ValueType = SymbolValueTypes.Number;
                            }
                            else if (attribute)
                            {
                                workSym.SymbolType = SymbolTypes.Variable;
                            }
                            else
                            {
                                workSym.Value = temp.ToString();
                                workSym.ValueType = SymbolValueTypes.String;
                            }
                        }
                        else
                        {
                            workSym.Value = temp.ToString();
                            workSym.ValueType = SymbolValueTypes.String;
                            quotedString = false;
                        }
                    }
                    this.m_equation.Add(workSym);
                }
            }, 64);
        }

        /// <summary>
        /// Returns a new list holding the cached entries in order, with each Variable entry set
        /// back to Undefined and a null value. Until Variables is assigned, such a variable reads
        /// as 0 in arithmetic, because toDecimal passes the null to Convert.ToDecimal, which
        /// returns 0 for null.
        /// </summary>
        private List<Symbol> copyPostfix(List<Symbol> list)
        {
            List<Symbol> lst = new List<Symbol>(list);
            for (var i = 0; i < lst.Count; i++)
            {
                var sym = lst[i];
                if (sym.SymbolType == SymbolTypes.Variable)
                {
                    sym.ValueType = SymbolValueTypes.Undefined;
                    sym.Value = null;
                    lst[i] = sym;
                }
            }
            return lst;
        }
        /// <summary>
        /// Convert infix equation to postfix for easy evaluation
        /// </summary>
        public void Infix2Postfix()
        {
            // Returns at once when m_postfix already holds tokens, as it does after a cache hit
            // for any non-empty expression; after an uncached Parse the list is empty and the
            // conversion runs.
            if (m_postfix.Count > 0)
                return;

            // The whole conversion runs under the shared lock, so conversions on different
            // instances happen one at a time and the cache write below can't interleave with a
            // lookup in Parse.
            lock (_syncLock)
            {

                Symbol workSym;
                Stack<Symbol> stack = new Stack<Symbol>();

                // Shunting-yard style: operands go straight to output, '(' waits on the stack, and
                // ')' pops back to its '(' and discards both brackets.
                foreach (Symbol sym in m_equation)
                {
                    if (sym.SymbolType == SymbolTypes.Value || sym.SymbolType == SymbolTypes.Variable)
                        m_postfix.Add(sym);
                    else if (sym.Name == "(")
                        stack.Push(sym);
                    else if (sym.Name == ")")
                    {
                        if (stack.Count > 0)
                        {
                            workSym = stack.Pop();
                            // Running out of stack before reaching '(' means a ')' without an
                            // opening bracket; both paths report it as ExpressionException with a
                            // 1-based position taken from ExprStartingPos.
                            while (workSym.Name != "(")
                            {
                                m_postfix.Add(workSym);
                                if (stack.Count > 0)
                                    workSym = stack.Pop();
                                else
                                    throw new ExpressionException(string.Format("Unexpected token '{0}' in expression: {1}, position: {2} ", sym.Name, m_equationDef, sym.ExprStartingPos + 1));
                            }
                        }
                        else
                            throw new ExpressionException(string.Format("Unexpected token '{0}' in expression: {1}, position: {2} ", sym.Name, m_equationDef, sym.ExprStartingPos + 1));
                    }
                    else
                    {
                        // Before an operator, function or comma is pushed, each operator, function
                        // or comma on top whose precedence is not lower than the new one moves to
                        // output. Equal precedence therefore groups left to right: 8-3-2 becomes 8
                        // 3 - 2 - and gives 3, and 2^3^2 gives (2^3)^2 = 64.
                        if (stack.Count > 0)
                        {
                            workSym = stack.Pop();
                            // stack.Count is tested before workSym is examined, so the last symbol
                            // popped is judged by the if below instead; a '(' stops the popping
                            // because Bracket isn't one of the three types.
                            while (stack.Count != 0
                                && (workSym.SymbolType == SymbolTypes.Operator || workSym.SymbolType == SymbolTypes.Function || workSym.SymbolType == SymbolTypes.Comma)
                                && !(Precedence(workSym) < Precedence(sym)))
                            {
                                m_postfix.Add(workSym);
                                workSym = stack.Pop();
                            }

                            // If the last popped symbol ranks equal or higher it goes to output;
                            // otherwise it is pushed back so it stays beneath the new symbol.
                            if ((workSym.SymbolType == SymbolTypes.Operator || workSym.SymbolType == SymbolTypes.Function || workSym.SymbolType == SymbolTypes.Comma)
                                && !(Precedence(workSym) < Precedence(sym)))
                                m_postfix.Add(workSym);
                            else
                                stack.Push(workSym);
                        }
                        // For 1+2*3, + is pushed back when * arrives because 1 < 2, and both are
                        // emitted at the end, giving 1 2 3 * +.
                        stack.Push(sym);
                    }
                }

                // Whatever is left goes to output top first, so the most recently pushed operator
                // comes out first.
                while (stack.Count > 0)
                {
                    workSym = stack.Pop();
                    m_postfix.Add(workSym);
                }

                // Stores the list object held by this instance, replacing any entry for the same
                // text; later Parse calls with that text get a new list built from it by
                // copyPostfix.
                if (_equationCache.Contains(m_equationDef))
                    _equationCache[m_equationDef] = m_postfix;
                else
                    _equationCache.Add(m_equationDef, m_postfix);
            }

        }

        /// <summary>
        /// Evaluate symbol lists
        /// </summary>
        public void EvaluatePostfix()
        {
            Symbol tempRightSym;
            Symbol tempLeftSym;
            Symbol tempResultSym;

            // Values, variables and results wait here until an operator or function consumes them;
            // commas are pushed too, as markers between function arguments.
            Stack<Symbol> stack = new Stack<Symbol>();
            List<Symbol> args = new List<Symbol>();

            // Only the flag is reset here; m_sErrorDescription keeps its old text until the next
            // error.
            m_bError = false;
            try
            {
                foreach (Symbol sym in m_postfix)
                {
                    if (sym.SymbolType == SymbolTypes.Value || sym.SymbolType == SymbolTypes.Variable
                        || sym.SymbolType == SymbolTypes.Result || sym.SymbolType == SymbolTypes.Comma)
                        stack.Push(sym);
                    else if (sym.SymbolType == SymbolTypes.Operator)
                    {
                        // The right operand is on top, so it is popped first: 10 - 4 is in postfix
                        // 10 4 -, giving right 4, left 10 and the result 6.
                        tempRightSym = stack.Pop();
                        tempLeftSym = stack.Pop();

                        // Evaluate catches exceptions from its operator switch and hands them back
                        // as an Error symbol rather than throwing.
                        tempResultSym = Evaluate(tempLeftSym, sym, tempRightSym);

                        if (tempResultSym.SymbolType == SymbolTypes.Error)
                        {
                            m_bError = true;
                            // Evaluate puts its own messages in Name and exception messages in
                            // Value, so both are joined; division by zero, for instance, gives
                            // "Divide by Zero." followed by a newline and 0. The ?. keeps a null
                            // Value from throwing.
                            m_sErrorDescription = tempResultSym.Name + "\n" + tempResultSym.Value?.ToString();
                            // Returning here leaves m_result and resultSymbol from the previous
                            // successful evaluation.
                            return;
                        }

                        stack.Push(tempResultSym);
                    }
                    else if (sym.SymbolType == SymbolTypes.Function)
                    {
                        // args is reused for every function call in the expression, so it is
                        // emptied first.
                        args.Clear();
                        tempRightSym = stack.Pop();
                        // A single argument sits directly on top of the stack.
                        if (tempRightSym.SymbolType == SymbolTypes.Value || tempRightSym.SymbolType == SymbolTypes.Variable
                        || tempRightSym.SymbolType == SymbolTypes.Result)
                        {
                            tempResultSym = EvaluateFunction(sym.Name, tempRightSym);
                            if (tempResultSym.SymbolType == SymbolTypes.Error)
                            {
                                m_bError = true;
                                m_sErrorDescription = tempResultSym.Name;
                                return;
                            }
                            stack.Push(tempResultSym);
                        }
                        else if (tempRightSym.SymbolType == SymbolTypes.Comma)
                        {
                            // With several arguments the top is a comma, and each comma has one
                            // argument directly beneath it; popping alternates argument and comma
                            // until a non-comma remains, which is the first argument. For f(a,b,c)
                            // the stack holds a b , c , so args collects c, b, a and is reversed
                            // to a, b, c.
                            while (tempRightSym.SymbolType == SymbolTypes.Comma)
                            {
                                tempRightSym = stack.Pop();
                                args.Add(tempRightSym);
                                tempRightSym = stack.Pop();
                            }
                            args.Add(tempRightSym);
                            args.Reverse();
                            tempResultSym = EvaluateFunction(sym.Name, args.ToArray());
                            if (tempResultSym.SymbolType == SymbolTypes.Error)
                            {
                                m_bError = true;
                                m_sErrorDescription = tempResultSym.Name;
                                return;
                            }
                            stack.Push(tempResultSym);
                        }
                        else // no parameters
                        {
                            stack.Push(tempRightSym);
                            tempResultSym = EvaluateFunction(sym.Name);
                            if (tempResultSym.SymbolType == SymbolTypes.Error)
                            {
                                m_bError = true;
                                m_sErrorDescription = tempResultSym.Name;
                                return;
                            }
                            stack.Push(tempResultSym);
                        }
                    }
                }

                // A well-formed expression leaves exactly one symbol; any other count leaves
                // Result and ResultSymbol unchanged without setting Error.
                if (stack.Count == 1)
                {
                    tempResultSym = stack.Pop();
                    resultSymbol = tempResultSym;
                    m_result = tempResultSym.Value;
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as popping an empty stack for 1 + (one operand short), or a null
                // value reaching ToString in a string function, are rethrown as
                // ApplicationException carrying the inner message and exception.
                throw new ApplicationException(string.Format("Error evaluating postfix of expression ({0}).", ex.Message), ex);
            }
        }
        #endregion

        #region Protected methods for sym evaluation

        /// <summary>
        /// Get the symbol precedence
        /// </summary>
        /// <param name="sym"></param>
        /// <returns></returns>
        protected int Precedence(Symbol sym)
        {
            // Only the relative order matters to Infix2Postfix: ^ binds tighter than * / %, which
            // bind tighter than + and -. Every other operator, including =, the comparisons, &&
            // and ||, falls to -1, so they share the lowest level and group left to right among
            // themselves. A function at 4 is emitted as soon as a lower operator follows its
            // closing bracket, so sin(x)^2 converts to x sin 2 ^.
            switch (sym.SymbolType)
            {
                case SymbolTypes.Bracket:
                    return 5;
                case SymbolTypes.Function:
                    return 4;
                case SymbolTypes.Comma:
                    return 0;
                default:
                    switch (sym.Name)
                    {
                        case "^":
                            return 3;
                        case "/":
                        case "*":
                        case "%":
                            return 2;
                        case "+":
                        case "-":
                            return 1;
                    }
                    break;
            }
            return -1;
        }

        /// <summary>
        /// Returns the sign of sym1 compared with sym2. Both values must be non-null, because
        /// GetType is called on each.
        /// </summary>
        private int compare(Symbol sym1, Symbol sym2)
        {
            int res;
            var arg1 = sym1.Value as IComparable;
            var arg2 = sym2.Value as IComparable;
            Type type1 = sym1.Value.GetType();
            Type type2 = sym2.Value.GetType();

            if (type1 == type2)
            {
                // Same runtime type: a direct CompareTo, so 3m against 5m gives a negative result.
                res = arg1.CompareTo(sym2.Value);
            }
            else
            { // type1 != type2
                try
                {
                    // With a numeric right side the left value is converted to the right's type
                    // and the comparison runs from the right, so it is negated to restore sym1's
                    // point of view; otherwise the right value is converted to the left's type.
                    if (Tools.IsNumeric(sym2.Value) && arg2 != null)
                        res = arg2.CompareTo(Convert.ChangeType(sym1.Value, type2)) * (-1);
                    else
                        res = arg1.CompareTo(Convert.ChangeType(sym2.Value, type1));
                }
                catch (ArgumentException)
                {
                    // Only ArgumentException falls back to comparing the two ToString texts with
                    // string.CompareTo, which follows the current culture; other conversion
                    // failures such as FormatException reach Evaluate's catch and become an Error
                    // symbol.
                    res = sym1.Value.ToString().CompareTo(sym2.Value.ToString());
                }
            } // type1 != type2
            return res;
        }

        /// <summary>
        /// Evaluate two symbol with operator between
        /// </summary>
        /// <param name="sym1">The left symbol</param>
        /// <param name="opr">Operator</param>
        /// <param name="sym2">The right symbol</param>
        /// <returns>Evaluation result</returns>
        protected Symbol Evaluate(Symbol sym1, Symbol opr, Symbol sym2)
        {
            // The result starts as a Result of type Number holding 0 and named after its operands,
            // e.g. 1+2. A failure comes back as SymbolType Error, with the message either in Name
            // or, from the catch below, in Value.
            Symbol sym = new Symbol();

            sym.Name = sym1.Name + opr.Name + sym2.Name;
            sym.ValueType = SymbolValueTypes.Number;
            sym.SymbolType = SymbolTypes.Result;
            sym.Value = 0;
            try
            {
                switch (opr.Name)
                {
                    case "^":
                        // ^ runs in double through Math.Pow, so its result is a double even for
                        // decimal operands: 2^0.5 gives about 1.414.
                        sym.Value = System.Math.Pow(toDouble(sym1), toDouble(sym2));
                        break;
                    case "/":
                        // Division is decimal; a zero divisor returns an Error named "Divide by
                        // Zero." instead of letting decimal division throw.
                        if (toDecimal(sym2) != decimal.Zero)
                            sym.Value = toDecimal(sym1) / toDecimal(sym2);
                        else //division by zero
                        {
                            sym.Name = "Divide by Zero.";
                            sym.SymbolType = SymbolTypes.Error;
                        }
                        break;
                    case "*":
                        sym.Value = toDecimal(sym1) * toDecimal(sym2);
                        break;
                    case "%":
                        // Decimal remainder keeps the sign of the left operand, so -7 % 3 gives
                        // -1.
                        sym.Value = toDecimal(sym1) % toDecimal(sym2);
                        break;
                    case "+":
                        // Numeric addition only when both sides are typed Number; a Number next to
                        // a String, a Boolean or an Undefined variable falls through to
                        // concatenation, so 1 + '2' gives the text 12.
                        if (sym1.ValueType == SymbolValueTypes.Number && sym2.ValueType == SymbolValueTypes.Number)
                        {
                            sym.Value = toDecimal(sym1) + toDecimal(sym2);
                        }
                        else if (sym1.ValueType == SymbolValueTypes.DateTime)
                        {
                            // A date plus a number adds whole days, the number cast to int so 2.7
                            // adds 2; a date plus a date adds the second one's ticks as a time
                            // span.
                            DateTime dt = (DateTime)sym1.Value;
                            if (sym2.ValueType == SymbolValueTypes.DateTime)
                            {
                                sym.Value = dt.Add(TimeSpan.FromTicks(((DateTime)sym2.Value).Ticks));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                            if (sym2.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = dt.Add(TimeSpan.FromDays((int)toDecimal(sym2)));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                        }
                        else if (sym2.ValueType == SymbolValueTypes.DateTime)
                        {
                            DateTime dt = (DateTime)sym2.Value;
                            if (sym1.ValueType == SymbolValueTypes.DateTime)
                            {
                                sym.Value = dt.Add(TimeSpan.FromTicks(((DateTime)sym1.Value).Ticks));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                            if (sym1.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = dt.Add(TimeSpan.FromDays((int)toDecimal(sym1)));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                        }
                        else
                        {
                            // A null on one side yields the other side's text; nulls on both sides
                            // make ToString throw NullReferenceException, which the catch below
                            // turns into an Error.
                            if (sym1.Value == null)
                                sym.Value = sym2.Value.ToString();
                            else if (sym2.Value == null)
                                sym.Value = sym1.Value.ToString();
                            else
                                sym.Value = sym1.Value.ToString() + sym2.Value.ToString();
                            sym.ValueType = SymbolValueTypes.String;
                        }
                        break;
                    case "-":
                        // Subtraction mirrors addition for dates, taking away ticks or whole days;
                        // any other pair is decimal subtraction, and a ValueType other than Number
                        // or Undefined makes toDecimal throw FormatException, which becomes an
                        // Error here.
                        if (sym1.ValueType == SymbolValueTypes.DateTime)
                        {
                            DateTime dt = (DateTime)sym1.Value;
                            if (sym2.ValueType == SymbolValueTypes.DateTime)
                            {
                                sym.Value = dt.Subtract(TimeSpan.FromTicks(((DateTime)sym2.Value).Ticks));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                            if (sym2.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = dt.Subtract(TimeSpan.FromDays((int)toDecimal(sym2)));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                        }
                        else if (sym2.ValueType == SymbolValueTypes.DateTime)
                        {
                            DateTime dt = (DateTime)sym2.Value;
                            if (sym1.ValueType == SymbolValueTypes.DateTime)
                            {
                                sym.Value = dt.Subtract(TimeSpan.FromTicks(((DateTime)sym1.Value).Ticks));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                            if (sym1.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = dt.Subtract(TimeSpan.FromDays((int)toDecimal(sym1)));
                                sym.ValueType = SymbolValueTypes.DateTime;
                            }
                        }
                        else
                            sym.Value = toDecimal(sym1) - toDecimal(sym2);
                        break;
                    case ">":
                        // Both values must be non-null; otherwise the result is typed Boolean but
                        // keeps the initial 0.
                        if (sym1.Value != null && sym2.Value != null)
                        {
                            // Values that implement IComparable go through compare; the Number
                            // branch and the text fallback run only for values that don't.
                            var comparerSym1 = sym1.Value as IComparable;
                            if (comparerSym1 != null)
                            {
                                int res = compare(sym1, sym2);
                                sym.Value = (res > 0);
                            }
                            else if (sym1.ValueType == SymbolValueTypes.Number && sym2.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = (toDecimal(sym1) > toDecimal(sym2));
                            }
                            else
                                sym.Value = (sym1.Value.ToString().CompareTo(sym2.Value.ToString()) > 0);
                        }
                        sym.ValueType = SymbolValueTypes.Boolean;
                        break;
                    case ">=":
                        // >= and <= treat two nulls as equal and return true.
                        if (sym1.Value == null && sym2.Value == null)
                        {
                            sym.Value = true;
                        }
                        else
                        {
                            var comparerSym1 = sym1.Value as IComparable;
                            if (comparerSym1 != null)
                            {
                                int res = compare(sym1, sym2);
                                sym.Value = (res >= 0);
                            }
                            else if (sym1.ValueType == SymbolValueTypes.Number && sym2.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = (toDecimal(sym1) >= toDecimal(sym2));
                            }
                            else if (sym1.Value != null && sym2.Value != null)
                                sym.Value = (sym1.Value.ToString().CompareTo(sym2.Value.ToString()) >= 0);
                        }
                        sym.ValueType = SymbolValueTypes.Boolean;
                        break;
                    case "<":
                        if (sym1.Value != null && sym2.Value != null)
                        {
                            // < is worked out as > with the operands swapped, compare(sym2, sym1)
                            // > 0, so 2 < 5 asks whether 5 is greater than 2.
                            var comparerSym2 = sym2.Value as IComparable;
                            if (comparerSym2 != null)
                            {
                                int res = compare(sym2, sym1);
                                sym.Value = (res > 0);
                            }
                            else if (sym1.ValueType == SymbolValueTypes.Number && sym2.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = (toDecimal(sym2) > toDecimal(sym1));
                            }
                            else
                                sym.Value = (sym2.Value.ToString().CompareTo(sym1.Value.ToString()) > 0);
                        }
                        sym.ValueType = SymbolValueTypes.Boolean;
                        break;
                    case "<=":
                        if (sym1.Value == null && sym2.Value == null)
                        {
                            sym.Value = true;
                        }
                        else
                        {
                            var comparerSym2 = sym2.Value as IComparable;
                            if (comparerSym2 != null)
                            {
                                int res = compare(sym2, sym1);
                                sym.Value = (res >= 0);
                            }
                            else if (sym1.ValueType == SymbolValueTypes.Number && sym2.ValueType == SymbolValueTypes.Number)
                            {
                                sym.Value = (toDecimal(sym2) >= toDecimal(sym1));
                            }
                            else if (sym1.Value != null && sym2.Value != null)
                                sym.Value = (sym2.Value.ToString().CompareTo(sym1.Value.ToString()) >= 0);
                        }
                        sym.ValueType = SymbolValueTypes.Boolean;
                        break;
                    case "==":
                    case "=":
                        // Two Numbers compare as decimals, so 2 and 2.0, or an int from len and a
                        // decimal literal, are equal.
                        if (sym1.ValueType == SymbolValueTypes.Number && sym2.ValueType == SymbolValueTypes.Number)
                        {
                            sym.Value = (toDecimal(sym1) == toDecimal(sym2));
                        }
                        else
                        {
                            var arg1 = sym1.Value;
                            var arg2 = sym2.Value;

                            // With a null on either side equality is by reference, so only null ==
                            // null is true; DBNull.Value is not null and so differs from it.
                            if (arg1 == null || arg2 == null)
                                sym.Value = (arg1 == arg2);
                            else
                            {
                                Type type1 = sym1.Value.GetType();
                                Type type2 = sym2.Value.GetType();
                                // When the runtime types differ, an enum or value-type side facing
                                // a reference-type side is replaced by its ToString text, so an
                                // enum holding Red equals 'Red' and a boxed int 5 equals '5'. Two
                                // different value types, such as int and double, are not converted
                                // and compare unequal.
                                if (type1 != type2)
                                {
                                    if ((type1.IsEnum && !type2.IsEnum)
                                        || (type1.IsValueType && !type2.IsValueType))
                                        arg1 = arg1.ToString();
                                    if ((type2.IsEnum && !type1.IsEnum)
                                        || (type2.IsValueType && !type1.IsValueType))
                                        arg2 = arg2.ToString();
                                }
                                sym.Value = arg1.Equals(arg2);
                            }
                        }
                        sym.ValueType = SymbolValueTypes.Boolean;
                        break;
                    case "<>":
                    case "!=":
                        // != negates the same rules as ==.
                        if (sym1.ValueType == SymbolValueTypes.Number && sym2.ValueType == SymbolValueTypes.Number)
                        {
                            sym.Value = (toDecimal(sym1) != toDecimal(sym2));
                        }
                        else
                        {
                            var arg1 = sym1.Value;
                            var arg2 = sym2.Value;

                            if (arg1 == null || arg2 == null)
                                sym.Value = !(arg1 == arg2);
                            else
                            {
                                Type type1 = sym1.Value.GetType();
                                Type type2 = sym2.Value.GetType();
                                if (type1 != type2)
                                {
                                    if ((type1.IsEnum && !type2.IsEnum)
                                        || (type1.IsValueType && !type2.IsValueType))
                                        arg1 = arg1.ToString();
                                    if ((type2.IsEnum && !type1.IsEnum)
                                        || (type2.IsValueType && !type1.IsValueType))
                                        arg2 = arg2.ToString();
                                }
                                sym.Value = !arg1.Equals(arg2);
                            }
                        }
                        sym.ValueType = SymbolValueTypes.Boolean;
                        break;
                    case "&&":
                        // && and || act only when both sides are typed Boolean; otherwise the
                        // result stays Number 0 with no error. Both operands are evaluated before
                        // the operator runs, so nothing short-circuits.
                        if (sym1.ValueType == SymbolValueTypes.Boolean && sym2.ValueType == SymbolValueTypes.Boolean)
                        {
                            sym.Value = bool.Parse(sym1.Value.ToString()) && bool.Parse(sym2.Value.ToString());
                            sym.ValueType = SymbolValueTypes.Boolean;
                        }
                        break;
                    case "||":
                        if (sym1.ValueType == SymbolValueTypes.Boolean && sym2.ValueType == SymbolValueTypes.Boolean)
                        {
                            sym.Value = bool.Parse(sym1.Value.ToString()) || bool.Parse(sym2.Value.ToString());
                            sym.ValueType = SymbolValueTypes.Boolean;
                        }
                        break;
                    default:
                        // Characters that checkEquationChar labelled Operator but that have no
                        // case here, such as #, end up as this error.
                        sym.SymbolType = SymbolTypes.Error;
                        sym.Name = "Undefine operator: " + opr.Name + ".";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Name keeps the operand text, e.g. a-b, while Value carries the exception
                // message; EvaluatePostfix joins the two.
                sym.SymbolType = SymbolTypes.Error;
                sym.Value = ex.Message;
            }

            return sym;
        }

        /// <summary>
        /// Evaluate function
        /// </summary>
        /// <param name="name">The function name</param>
        /// <param name="args">The arguments</param>
        /// <returns></returns>
        protected Symbol EvaluateFunction(string name, params Symbol[] args)
        {
            // Arguments arrive in source order from EvaluatePostfix and the name is matched
            // case-insensitively through ToLower. The result defaults to a Result of type Number
            // holding 0; a wrong argument count gives an Error whose Name is the message.
            // Exceptions are not caught here, so a failed conversion reaches EvaluatePostfix and
            // becomes ApplicationException.
            Symbol res = new Symbol();
            // arg is the first argument, or null when none were passed; each case checks
            // args.Length before using it.
            Symbol arg = args.Length > 0 ? args[0] : null;
            res.Name = "";
            res.ValueType = SymbolValueTypes.Number;
            res.SymbolType = SymbolTypes.Result;
            res.Value = 0;

            switch (name.ToLower())
            {
                case "cos":
                    if (args.Length == 1)
                    {
                        // Name records the call text for messages, showing a null value as the
                        // word null.
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";

                        // The trigonometric functions work in radians and return double, so
                        // cos(pi) gives -1.
                        res.Value = System.Math.Cos(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "sin":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";

                        res.Value = System.Math.Sin(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "tan":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Tan(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "cosh":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Cosh(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "sinh":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Sinh(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "tanh":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Tanh(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "log":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // log is base 10, so log(100) gives 2; ln below is the natural logarithm.
                        res.Value = System.Math.Log10(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "ln":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Log(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "logn":
                    if (args.Length == 2)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + "'" + toStr(args[1].Value, null) + ")";

                        // logn(x, b) is the logarithm of x in base b through Math.Log(x, b), so
                        // logn(8, 2) gives 3.
                        res.Value = System.Math.Log(toDouble(arg), toDouble(args[1]));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "sqrt":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Sqrt(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "abs":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // abs stays in decimal, so abs(-2.5) returns 2.5m rather than a double.
                        res.Value = System.Math.Abs(toDecimal(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "acos":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // Math.Acos and Math.Asin return NaN for inputs outside -1 to 1 instead of
                        // throwing, so such a call yields NaN with no Error.
                        res.Value = System.Math.Acos(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "asin":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Asin(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "atan":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Atan(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "exp":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = System.Math.Exp(toDouble(arg));
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "len":
                case "length":
                    if (args.Length == 1)
                    {
                        // len counts the characters of the value's ToString text, with null and
                        // DBNull giving 0, so len('abc') is 3 as an int.
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = 0;
                        if (arg.Value != null && !(arg.Value is DBNull))
                            res.Value = arg.Value.ToString().Length;

                        res.ValueType = SymbolValueTypes.Number;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "trim":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // trim and its variants call ToString on the value, so a null argument
                        // throws NullReferenceException here, which EvaluatePostfix rethrows as
                        // ApplicationException.
                        res.Value = arg.Value.ToString().Trim();

                        res.ValueType = SymbolValueTypes.String;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "trimstart":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = arg.Value.ToString().TrimStart();
                        res.ValueType = SymbolValueTypes.String;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "trimend":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = arg.Value.ToString().TrimEnd();

                        res.ValueType = SymbolValueTypes.String;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "replace":
                    if (args.Length == 3)
                    {
                        res.Name = string.Format("{0}({1}, {2}, {3})", name, arg.Value, args[1].Value, args[2].Value);
                        // replace(text, old, new) replaces every occurrence, and a null text gives
                        // null. The result is typed Undefined, which toDecimal still accepts, so
                        // replace('1,5', ',', '.') * 2 gives 3.
                        if (arg.Value != null)
                            res.Value = arg.Value.ToString().Replace(args[1].Value.ToString(), args[2].Value.ToString());
                        else
                            res.Value = null;

                        res.ValueType = SymbolValueTypes.Undefined;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "tonumber":
                case "number":
                    if (args.Length == 1)
                    {
                        var val = arg.Value;
                        res.Name = name + "(" + toStr(val, "null") + ")";
                        // Number values pass through as they are; null and DBNull become 0;
                        // anything else is trimmed, ',' swapped for '.', and parsed with the
                        // invariant culture, so '1,5' gives 1.5 while '1.234,5' turns into 1.234.5
                        // and ends as an Error.
                        if (arg.ValueType == SymbolValueTypes.Number)
                        {
                            res.Value = val;
                        }
                        else if (val == null || val is DBNull)
                        {
                            res.Value = 0;
                            res.ValueType = SymbolValueTypes.Number;
                        }
                        else if (decimal.TryParse(val.ToString().Trim().Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out decimal d))
                        {
                            res.Value = d;
                            res.ValueType = SymbolValueTypes.Number;
                        }
                        else
                        {
                            res.Name = $"\"{val}\" is not valid number!";
                            res.SymbolType = SymbolTypes.Error;
                        }
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "tostring":
                case "string":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // A null value stays null but the result is still typed String.
                        res.Value = arg.Value == null ? null : arg.Value.ToString();
                        res.ValueType = SymbolValueTypes.String;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "tobool":
                case "bool":
                case "toboolean":
                case "boolean":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // Tools.StringToBool decides how the text maps to a boolean; a null
                        // argument throws at ToString.
                        res.Value = Tools.StringToBool(arg.Value.ToString());
                        res.ValueType = SymbolValueTypes.Boolean;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "isnull":
                    if (args.Length == 1)
                    {
                        // One argument tests for null or DBNull; with two, the first value is
                        // returned unless it is null or DBNull, else the second, keeping the
                        // chosen side's ValueType.
                        if (arg.Value == null || arg.Value == DBNull.Value)
                            res.Value = true;
                        else
                            res.Value = false;
                        res.ValueType = SymbolValueTypes.Boolean;
                    }
                    else if (args.Length == 2)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + "'" + toStr(args[1].Value, "null") + ")";
                        if (arg.Value != null && arg.Value != DBNull.Value)
                        {
                            res.Value = arg.Value;
                            res.ValueType = arg.ValueType;
                        }
                        else
                        {
                            res.Value = args[1].Value;
                            res.ValueType = args[1].ValueType;
                        }
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "isnullorempty":
                    if (args.Length == 1)
                    {
                        // Empty text counts as empty along with null and DBNull; for this case and
                        // the next, any argument count other than one returns the default Number 0
                        // with no error.
                        if (arg.Value == null || arg.Value == DBNull.Value || string.Empty.Equals(arg.Value.ToString()))
                            res.Value = true;
                        else
                            res.Value = false;
                        res.ValueType = SymbolValueTypes.Boolean;
                    }
                    break;
                case "isnotnullorempty":
                    if (args.Length == 1)
                    {
                        if (arg.Value == null || arg.Value == DBNull.Value || string.Empty.Equals(arg.Value.ToString()))
                            res.Value = false;
                        else
                            res.Value = true;
                        res.ValueType = SymbolValueTypes.Boolean;
                    }
                    break;
                case "toupper":
                case "uppercase":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // ToUpper here and ToLower below follow the current culture.
                        res.Value = arg.Value == null ? null : arg.Value.ToString().ToUpper();
                        res.ValueType = SymbolValueTypes.String;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "tolower":
                case "lowercase":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        res.Value = arg.Value == null ? null : arg.Value.ToString().ToLower();
                        res.ValueType = SymbolValueTypes.String;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "substr":
                case "substring":
                    if (args.Length == 2)
                    {
                        res.Name = name + "('" + toStr(arg.Value, "null") + "', " + toStr(args[1].Value, "null") + ")";
                        // The start index goes through toInt. The two-argument form throws when
                        // start is past the end; the three-argument form cuts the count to what
                        // remains, so substring('hello', 3, 10) gives lo.
                        int startIndex = toInt(args[1].Value);

                        res.Value = (arg.Value == null ? null : arg.Value.ToString().Substring(startIndex));
                        res.ValueType = SymbolValueTypes.String;
                    }
                    else if (args.Length == 3)
                    {
                        object val = arg.Value;
                        res.Name = name + "('" + toStr(val, "null") + "', " + toStr(args[1].Value, "null") + ", " + toStr(args[2].Value, "null") + ")";

                        res.Value = null;
                        res.ValueType = SymbolValueTypes.String;
                        if (val != null)
                        {
                            int startIndex = toInt(args[1].Value);
                            int count = toInt(args[2].Value);
                            int length = count;
                            string s = val.ToString();
                            if (s != null)
                            {
                                int len = s.Length;
                                if ((startIndex + length) > len)
                                    length = len - startIndex;

                                res.Value = s.Substring(startIndex, length);
                            }
                        }
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "indexof":
                    if (args.Length == 2)
                    {
                        res.Name = name + "('" + toStr(arg.Value, "null") + "', " + toStr(args[1].Value, "null") + ")";

                        // Searches case-insensitively with the invariant culture and gives -1 for
                        // a null source, so indexof('Hello', 'L') is 2.
                        res.Value = (arg.Value == null ? -1 : arg.Value.ToString().IndexOf(args[1].Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        res.ValueType = SymbolValueTypes.Number;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "contains":
                    if (args.Length == 2)
                    {
                        res.Name = name + "('" + toStr(arg.Value, "null") + "', " + toStr(args[1].Value, "null") + ")";

                        // Uses the same case-insensitive search, so contains('Hello', 'LL') is
                        // true; a null source gives false.
                        res.Value = (arg.Value != null && arg.Value.ToString().IndexOf(args[1].Value.ToString(), StringComparison.InvariantCultureIgnoreCase) > -1);
                        res.ValueType = SymbolValueTypes.Boolean;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "startswith":
                    if (args.Length == 2)
                    {
                        res.Name = name + "('" + toStr(arg.Value, "null") + "', " + toStr(args[1].Value, "null") + ")";

                        // False whenever either side is null; otherwise a case-insensitive
                        // invariant prefix test.
                        res.Value = (arg.Value != null && args[1].Value != null && arg.Value.ToString().StartsWith(args[1].Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        res.ValueType = SymbolValueTypes.Boolean;
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "coalesce": //COALESCE ( expression1, expression2,...expressionN )
                    // Returns the first argument whose value isn't null, with its ValueType;
                    // DBNull counts as a value here, and when every value is null the result stays
                    // Number 0.
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (args[i].Value != null)
                        {
                            res.Value = args[i].Value;
                            res.ValueType = args[i].ValueType;
                            break;
                        }
                    }
                    break;
                case "inc":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";

                        // A non-numeric first argument becomes an Error through incOrDec, but a
                        // non-numeric step in the two-argument form throws from toDecimal before
                        // incOrDec runs.
                        incOrDec(arg, decimal.One, res);
                    }
                    else if (args.Length == 2)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        decimal increment = toDecimal(args[1]);
                        incOrDec(arg, increment, res);
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                case "dec":
                    if (args.Length == 1)
                    {
                        res.Name = name + "(" + toStr(arg.Value, "null") + ")";
                        // dec accepts only one argument and always subtracts 1.
                        incOrDec(arg, decimal.MinusOne, res);
                    }
                    else
                    {
                        res.Name = "Invalid number of parameters in: " + name + ".";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
                default:
                    // Unknown names go to the delegate set through DefaultFunctionEvaluation with
                    // the same args array; without a delegate the call fails with a "not found"
                    // Error.
                    if (m_defaultFunctionEvaluation != null)
                    {
                        res = m_defaultFunctionEvaluation(name, args);
                    }
                    else
                    {
                        res.Name = "Function: " + name + ", not found.";
                        res.SymbolType = SymbolTypes.Error;
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// Fills the caller's result symbol in place with toDecimal(arg0) + increment, typed
        /// Number. A FormatException, from a non-numeric ValueType or unparseable text, turns it
        /// into an Error naming the value, so inc('abc') gives "abc" is not valid number!.
        /// </summary>
        private void incOrDec(Symbol arg0, decimal increment, Symbol result)
        {
            try
            {
                result.Value = toDecimal(arg0) + increment;
                result.ValueType = SymbolValueTypes.Number;
            }
            catch (FormatException)
            {
                result.Name = $"\"{arg0.Value}\" is not valid number!";
                result.SymbolType = SymbolTypes.Error;
            }
        }
        /// <summary>
        /// Returns defaultValue for null so call names can be built without a separate null test.
        /// </summary>
        private string toStr(object o, string defaultValue)
        {
            if (o != null)
                return o.ToString();
            return defaultValue;
        }

        /// <summary>
        /// An int is unboxed; anything else is formatted and parsed with int.Parse, so a literal 3
        /// (a decimal 3) works but 3.0 fails because its text has fractional digits.
        /// </summary>
        private int toInt(object o)
        {
            if (o is int)
                return (int)o;
            return int.Parse(o.ToString());
        }
        /// <summary>
        /// Accepts Number and Undefined symbols, the latter covering unset variables and replace
        /// results. Strings get '.' swapped for the NumberFormat separator, as literals do in
        /// Parse; other values, including doubles from pi or the Math functions and null (read as
        /// 0), go through Convert.ToDecimal. Any other ValueType throws FormatException, which
        /// incOrDec catches.
        /// </summary>
        private decimal toDecimal(Symbol sym)
        {
            if (sym.ValueType == SymbolValueTypes.Number || sym.ValueType == SymbolValueTypes.Undefined)
            {
                if (sym.Value is decimal)
                    return (decimal)sym.Value;
                else if (sym.Value is string)
                    return Convert.ToDecimal((sym.Value as string).Replace(".", _formatProvider.NumberDecimalSeparator), _formatProvider);
                else
                    return Convert.ToDecimal(sym.Value, _formatProvider);
            }
            else
                throw new FormatException("Value is not numeric");
        }
        private double toDouble(Symbol sym)
        {
            if (sym.ValueType == SymbolValueTypes.Number || sym.ValueType == SymbolValueTypes.Undefined)
            {
                if (sym.Value is double)
                    return (double)sym.Value;
                else
                    return Convert.ToDouble(sym.Value);
            }
            else
                throw new Exception("Value is not numeric");
        }

        #endregion
    }
}
