/*
 * Image bytes and a file name attached to one attribute of an object, which is identified by
 * ObjectIC, ObjectU and ObjectName.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal
{	
	public interface IQIFormattedTextImage : IEntity, ICloneable, INotifyPropertyChanged
	{
		long ObjectIC {get; set;}
		int ObjectU {get; set;}
		string ObjectName {get; set;}
		string AttributeName {get; set;}
		string FileName {get; set;}
		byte[] Image {get; set;}
	}
}
