/*
 * Holds a DateTime in a class so it travels by reference.
 */
using System;

internal class __boxed_System_DateTime
{
	public DateTime Value;
}
