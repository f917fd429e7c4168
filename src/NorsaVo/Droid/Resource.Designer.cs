#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("NorsaVo.Droid.Resource", IsApplication=true)]

namespace NorsaVo.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.2.1.111")]
    public partial class Resource {
		static Resource ()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}
        
        public partial class Drawable {
            
            // aapt resource value: 0x7f080000
            public const int banner = 2131230720;
            
            // aapt resource value: 0x7f080001
            public const int debug_noti = 2131230721;
            
            // aapt resource value: 0x7f080002
            public const int ic_mtrl_media_btn_stop = 2131230722;
            
            // aapt resource value: 0x7f080003
            public const int icon_tv = 2131230723;
            
            // aapt resource value: 0x7f080004
            public const int logo = 2131230724;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public partial class Id {
            
            // aapt resource value: 0x7f090000
            public const int search_view = 2131296256;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7f0c0000
            public const int voice_dialog = 2131492864;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public partial class Raw {
            
            // aapt resource value: 0x7f0f0000
            public const int sound_reminders = 2131689472;
            
            static Raw() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Raw() {
            }
        }
        
        public partial class String {
            
            // aapt resource value: 0x7f100000
            public const int TvAllowMicrophone = 2131755008;
            
            // aapt resource value: 0x7f100001
            public const int action_cancel = 2131755009;
            
            // aapt resource value: 0x7f100002
            public const int app_id = 2131755010;
            
            // aapt resource value: 0x7f100003
            public const int app_name = 2131755011;
            
            // aapt resource value: 0x7f100004
            public const int default_web_client_id = 2131755012;
            
            // aapt resource value: 0x7f100005
            public const int server_error_title = 2131755013;
            
            // aapt resource value: 0x7f100006
            public const int tv_reminder = 2131755014;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
        
        public partial class Style {
            
            // aapt resource value: 0x7f110000
            public const int DialogAnimationTheme = 2131820544;
            
            // aapt resource value: 0x7f110001
            public const int MainTheme = 2131820545;
        }
    }
}
