/*
 * Formats the current UTC time in the RFC 1123 style that HTTP Date headers use, with en-US day
 * and month names.
 */
using System;
using System.Globalization;

namespace com.brasator.http
{
    public  class HttpUtils     
    {
        public static String GetGMTTime()
        {
           return DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",CultureInfo.CreateSpecificCulture("en-US"));
        }
        
        
    }


}
