/*
 * Encodes and decodes one numeric channel's values as trace text tokens. A value is either
 * explicit, a first difference prefixed with an apostrophe, or a second difference prefixed with a
 * double quote. GetNext turns successive values into tokens and Consume turns tokens back into
 * values. Both move through the State machine and keep the previous value in m_explicit and the
 * previous difference in m_speed, so one instance must see one sequence in order. PrintDouble
 * writes at most three decimals and drops trailing zeros.
 */
using System;
using System.Linq;
using System.Globalization;

namespace com.evritra.rallazo.pil.inkml
{
    internal class NumberFormatter : Formatter
    {
        public enum State { EXPLICIT, FIRST_O, SECOND_O }

        private double m_explicit;
        private bool m_explicitSet;
        private double m_speed;
        private bool m_speedSet;
        private State m_state;

        public NumberFormatter() : base()
        {}

        public NumberFormatter(InkChannel c) : base(c)
        {}

        /// <summary>
        /// Worked example for 10, 12, 15, 19. The first value prints " 10". The second stores a
        /// speed of 2 and prints an apostrophe with 2. The third gives 15-12-2 = 1 with speed 3 and
        /// prints a double quote with 1, since the state was FIRST_O. The fourth gives 19-15-3 = 1
        /// with speed 4 and prints " 1", because a second-order run carries its quote only once.
        /// </summary>
        internal override string GetNext(double next)
        {
            // Values are taken as printed (three decimals), so the differences add up on load to
            // the printed values without drift.
            next = Math.Round(next, 3);
            if (m_state == State.EXPLICIT && !m_explicitSet)
            {
                m_explicit = next;
                m_explicitSet = true;

                return Prepair(ValueOf(next));
            }
            else if (m_state == State.EXPLICIT)
            {
                m_speed = next - m_explicit;
                m_speedSet = true;
                m_state = State.FIRST_O;

                m_explicit = next;
                m_explicitSet = true;

                return Prepair("'" + ValueOf(m_speed));
            }
            else
            {
                // Second difference: the new step minus the previous step; m_speed then becomes
                // the new step.
                double value = next - m_explicit - m_speed;
                m_speed = next - m_explicit;
                m_speedSet = true;
                m_explicit = next;
                m_explicitSet = true;

                string qualifier = (m_state == State.FIRST_O) ? "\"" : "";

                m_state = State.SECOND_O;

                return Prepair(qualifier + ValueOf(value));
            }
        }

        /// <summary>
        /// Decoding mirrors GetNext: a prefix switches the state, the rest of the token is parsed
        /// with the invariant culture, and GetValueForPoint adds it onto the running value. The
        /// tokens 10, apostrophe 2, double quote 1, then 1 give back 10, 12, 15, 19.
        /// </summary>
        internal override double Consume(string result)
        {
            char first = result.ToCharArray().ElementAt(0);

            switch (first)
            {
                case '!':
                case '\'':
                case '"':
                    if (first == '!')
                    {
                        SetState(State.EXPLICIT);
                    }
                    else if (first == '\'')
                    {
                        SetState(State.FIRST_O);
                    }

                    if (GetChannel().IsIntermittent())
                    {
                        throw new Exception("An intermittent does not accepts qualifier prefixes for the values");
                    }
                    else
                    {
                        // A double quote is refused while the state is still EXPLICIT, so a
                        // second-order run must follow a first-order value.
                        if(result.ToCharArray().ElementAt(0) == '"')
                        {
                            if(GetState() == State.EXPLICIT)
                            {
                                throw new Exception("A numerical channel cannot switch from explicit values to second order values");
                            }

                            SetState(State.SECOND_O);
                        }

                        result = result.Substring(1);

                        return GetValueForPoint(double.Parse(result, CultureInfo.InvariantCulture));
                    }

                // A comma or question mark marks a missing value and is allowed only on
                // intermittent channels; it clears the last value and returns NaN.
                case ',':
                case '?':
                    if(!GetChannel().IsIntermittent())
                    {
                        throw new Exception("Non intermittent channel");
                    }

                    UnsetLastValue();

                    return double.NaN;

                // A star repeats the last value and is refused when none is held.
                case '*':
                    if(!HasLastValue())
                    {
                        throw new Exception("The value '*'  is not accepted at the first position.");
                    }
                    else
                    {
                        return GetValueForPoint(GetLastValue());
                    }

                default:
                    return GetValueForPoint(double.Parse(result, CultureInfo.InvariantCulture));
            }
        }

        internal override string ValueOf(double d)
        {
            return PrintDouble(d);
        }

        /// <summary>
        /// Prints the magnitude as an integer part and up to three rounded decimals, digit by
        /// digit, adding the sign separately; NaN prints as "?".
        /// </summary>
        private static string PrintDouble(double d)
        {
            if(double.IsNaN(d))
            {
                return "?";
            }

            long integralPart = Math.Abs((long)d);
            bool negative = d < 0;
            int fracturePart = (int)Math.Round((Math.Abs(d) - integralPart) * 1000);

            // Rounding can carry over: 2.9996 gives 1000 thousandths, so the result becomes "3".
            if(fracturePart == 1000)
            {
                integralPart++;
                fracturePart = 0;
            }

            // With no fraction the sign is dropped for zero, so -0.0004 prints "0".
            if(fracturePart == 0)
            {
                return ((!negative || integralPart == 0) ? "" : "-") + integralPart;
            }

            string fracture = "";
            bool end = false;

            // The loop skips trailing zero digits until the first nonzero one, then keeps every
            // higher digit. For 250 thousandths, i=1 skips the 0, i=2 adds 5 and i=3 adds 2,
            // giving ".25"; with integral part 0, -0.25 prints "-.25".
            for(int i = 1; i <= 3; i ++)
            {
                if(fracturePart % Math.Pow(10, i) != 0 || end)
                {
                    fracture = ((int)((fracturePart % Math.Pow(10, i)) / Math.Pow(10, i - 1))) + fracture;
                    fracturePart -= (int)(fracturePart % Math.Pow(10, i));

                    end = true;
                }
            }

            if(fracture.Length != 0)
            {
                fracture = "." + fracture;
            }

            if(integralPart == 0)
            {
                return ((!negative) ? "" : "-") + fracture;
            }
            else
            {
                return ((!negative) ? "" : "-") + integralPart + fracture;
            }
        }

        /// <summary>
        /// A token that begins with a qualifier, star, question mark or minus sign is returned
        /// unchanged; any other gets a leading space that separates it from the preceding token.
        /// </summary>
        private string Prepair(string value)
        {
            char first = value.ToCharArray().ElementAt(0);

            switch (first)
            {
                case '!' :
                case '"' :
                case '\'' :
                case '?' :
                case '*' :
                case '-' :
                    
                    return value;

                default:
                    return (" " + value);
            }
        }

        /// <summary>
        /// Applies a decoded number according to the state. Explicit replaces the running value.
        /// First order sets the step and adds it. Second order adds the number to the step and then
        /// adds the step.
        /// </summary>
        private double GetValueForPoint(double value)
        {
            switch (GetState())
            {
                case State.EXPLICIT :
                    m_explicit = value;
                    return m_explicit;

                case State.FIRST_O :
                    m_speed = value;
                    m_explicit += value;
                    return m_explicit;

                case State.SECOND_O :
                    m_speed += value;
                    m_explicit += m_speed;
                    return m_explicit;

                default :
                    return double.NaN;
            }
        }

        private void SetState(State state)
        {
            m_state = state;
        }

        private State GetState()
        {
            return m_state;
        }
    }
}
