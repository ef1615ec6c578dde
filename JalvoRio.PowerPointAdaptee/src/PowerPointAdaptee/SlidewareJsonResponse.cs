/*
 * Carries three optional yes/no flags about inserted content, where null means no value was given.
 */
namespace JalvoRio.PowerPointAdaptee
{
    public class SlidewareJsonResponse
    {
        public bool? insert_join_instructions;

        public bool? insert_screenshots;

        public bool? insert_web_content;
    }
}
