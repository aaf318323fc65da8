/*
 * Names the four basic arithmetic operations: add, subtract, multiply and divide.
 */
namespace belreren.Classes
{
    public enum MathOperation
    {
        Add, Subtract, Multiply, Divide
    }
}
