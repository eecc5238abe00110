using System;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Represents event args for event with value inside
  /// </summary>
  public class ValueFethedEventArgs<T> : EventArgs
  {
    /// <summary>
    /// The value is set once here, and the private setter keeps it fixed for listeners.
    /// </summary>
    public ValueFethedEventArgs(T value) 
    {
      Value = value;
    }

    /// <summary>
    /// Value of any type
    /// </summary>
    public T Value { get; private set; }
  }
}
