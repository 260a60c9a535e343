/*
 * Declares a single operation that maps a URL to an array of image URL strings.
 */
using System;

namespace WebImageLib
{
    public interface IWebImage
    {
        String[] getImageUrlList(String url);
    }
}
