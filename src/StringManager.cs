/*
 * Formats a TimeSpan as zero-padded hours, minutes and seconds joined by ": ", so 1h 5m 9s gives
 * "01: 05: 09"; days are dropped.
 */
using System;
using UnityEngine;

public class StringManager {
	public string GetStringFromTimeSpan(TimeSpan timeSpan){
		string tempHours = timeSpan.Hours.ToString();
		if(timeSpan.Hours<10){
			tempHours = "0"+tempHours;
		}
		
		string tempMunutes = timeSpan.Minutes.ToString();
		if(timeSpan.Minutes<10){
			tempMunutes = "0"+tempMunutes;
		}
		
		string tempSeconds = timeSpan.Seconds.ToString();
		if(timeSpan.Seconds<10){
			tempSeconds = "0"+tempSeconds;
		}
		
		return tempHours+": "+tempMunutes+": "+tempSeconds;
	}
}
