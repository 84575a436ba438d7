/*
 * Holds process-wide settings and user-facing text as static fields, so callers read them through
 * the type and never need an instance. The three bool flags are plain static fields, not readonly,
 * so they can be changed at run time; App.DownloadXMLFile reads NOT_DOWNLOAD_XML before it
 * downloads. The strings are static readonly. App.OnStart shows MSG_STARTUP when another instance
 * holds the mutex and MSG_OS_NOT_SUPPORT when the OS check fails, and DownloadWindow opens
 * URL_VIDEO. The INFO_ strings hold the version, privacy and licence text.
 */
namespace DriverInstallHelper
{
    public class Consts
    {
        /// <summary>
        /// Every member is static, so an object made with this constructor carries no state of its
        /// own.
        /// </summary>
        public Consts() {
        }

        #region define constant value

        // for Debug
        public static bool ADD_DEBUG_USB_DEVICE = false;
        /// <summary>
        /// Debug switches, false by default. Because they are non-readonly statics, setting one
        /// changes the value for every reader in the process.
        /// </summary>
        public static bool ADD_DEBUG_NET_DEVICE = false;

        /// <summary>
        /// When true, App.DownloadXMLFile returns at once and no XML file is fetched into the temp
        /// folder.
        /// </summary>
        public static bool NOT_DOWNLOAD_XML = false;

        /// <summary>
        /// Shown by App.OnStart when WaitOne on the single-instance mutex fails.
        /// </summary>
        public static readonly string MSG_STARTUP = "程序已启动。";
        /// <summary>
        /// Shown by App.OnStart when MainWindow.CheckOSInfo returns false.
        /// </summary>
        public static readonly string MSG_OS_NOT_SUPPORT = "非支持环境，请从 http://www.vendor-drivers.example 下载对应驱动程序。";
        public static readonly string MSG_UNINSTALL = "请先卸载现有驱动后，再进行安装。";
        public static readonly string MSG_DOWNLOAD_ERR = "驱动下载失败，请从 http://www.vendor-drivers.example 下载对应驱动程序。";

        // define URLxml and Video URLxml
        public static readonly string URL_VIDEO = "https://download.vendor-media.example/video/consumable.mp4";
        /// <summary>
        /// App.DownloadXMLFile saves this file under its last path segment inside the temp
        /// DriverInstallHelper folder. URL_VIDEO above is opened by the video button in
        /// DownloadWindow through Process.Start.
        /// </summary>
        public static readonly string URL_DOWNLOAD_XML = "https://download.vendor-media.example/device-info/device.xml";

        // about Window
        public static readonly string INFO_VERSION = "版本 V1.0";
        /// <summary>
        /// Built by joining literal pieces into one string. Only the first piece carries a line
        /// break, so the heading sits on its own line and the rest runs on as a single paragraph.
        /// </summary>
        public static readonly string INFO_Privacy = "隐私政策\n" +
                                        "我们尊重您的个人隐私，" +
                                        "Exemplar对个人数据的收集和使用会严格按照" +
                                        "最新发布的隐私条款 (https://support.vendor-site.example/g/s/common/cn/cn/zh/privacy.html) 来执行。" +
                                        "此隐私条款的所有内容和条件是EULA的一部分，并适用于您。";
        /// <summary>
        /// One string made of literal pieces, where a single line break ends a line and a double
        /// line break separates the numbered sections. A display that keeps line breaks therefore
        /// shows each section as its own block.
        /// </summary>
        public static readonly string INFO_EULA = "最终用户许可协议\n\n" +
            "重要说明——请仔细阅读：\n" +
            "本最终用户许可协议（“EULA”）是您与您和Exemplar 公司" +
            "（以下简称“Exemplar”、“我们”或“我们的”）之间的合法协议，" +
            "适用于您对本 EULA 随附的应用软件包括相关的材料或文档" +
            "（以下简称“本软件”)的使用。\n" +
            "只有在同意EULA内容的情况下，才能使用本软件。\n" +
            "如果客户不同意EULA内容的话，客户就不能使用本软件。另外，在客户使用本软件时，视为同意EULA的内容。\n\n" +

            "条款和条件\n" +
            "1. 所有权\n" +
            "软件中包含及软件所拥有的一切权利、产权和权益（包括其中的所有版权和其他知识产权）归 Exemplar 或其供应商所有。\n" +
            "该软件仅是获得授权许可使用，而非出售。\n\n" +

            "2. 许可的授予\n" +
            "2.1 Exemplar 授予您在自己的设备上安装和使用软件副本的非独占许可，以便在必要范围内将此类软件用于 Exemplar 产品（包括但不限于标签打印机产品）（以下简称“Exemplar 设备”）。\n" +
            "2.2 此外，Exemplar授权您制作该软件唯一的一份副本，\n" +
            "仅用于存档和备份的目的。\n" +
            "任何此类副本同样应当复制原件上的一切版权和知识产权标记。\n" +
            "2.3 除以上第 2.1 和 2.2 节明确许可范围之外，或除了您可依据法律有权这样做（且该权利不能被合法排除）的情况之外，您不得 (i) 制作本软件的任何副本（包括软件中的相关文档或材料，例如，包括但不限于 Exemplar 提供的图标、文档、照片、插图和电影）；(ii) 修改软件；(iii) 逆向工程、反汇编或反向编译，或使用本软件创建任何衍生品，或 (iv) 出租或者转授权本软件。\n\n" +

            "3. 免责声明\n" +
            "在法律允许的范围内，将本软件“按原样”提供给您，不附带任何形式的担保或条件，无论是口头还是书面，明示还是暗示。Exemplar明确放弃对适销性、质量满意度、非侵权性和/或针对某一特定用途的适用性的任何暗示担保或条件。\n\n" +

            "4. 责任限制\n" +
            "在任何情况下，无论是基于合同、侵权行为或其他原则，Exemplar均不对由于使用、无法使用该软件，或该软件使用结果所造成的任何利润损失、商业机会损失、使用数据的丢失、业务中断，或任何形式的间接性、特殊性、偶然性、惩罚性、惩戒性或后果性的损害承担责任。\n\n" +

            "5. 使用软件所发生的成本、费用\n" +
            "您同意并理解在使用本软件过程中，如果产生与网络和服务器有关的通信费用的话，将由您承担所述费用。\n" +
            "除了上述费用外，您应自行承担因使用本软件所产生的任何成本或花销。\n" +
            "在任何情况下，Exemplar均不对上述费用、成本或花销做出补偿。\n\n" +

            "6.第三方服务\n" +
            "该软件允许您自行决定利用第三方服务和应用程序（包括但不限于云存储服务，并通过访问此类第三方提供的网站来订购第三方产品）（统称为“第三方服务”）。\n" +
            "第三方单独定义和提供的条款与条件适用于第三方服务。\n" +
            "使用此类第三方服务完全由您自己决定并自行承担的风险，因此 Exemplar 对获取最小容量或空间来存储文件和数据概不负责，即使在您尝试将您的文件和数据传入或传出第三方服务时没有足够的容量或空间也是如此。\n" +
            "此外，因软件使用第三方服务而对您和您的财产（包括您上传或尝试上传的任何数据）导致的任何错误、损失和损坏，无论是否显而易见，Exemplar 概不负责，包括但不限于：\n" +
            "i) 当您尝试上传、下载或以其他方式将其传输到第三方服务或从第三方服务传输时，造成的任何文件和数据损失或损坏，\n" +
            "ii) 通过对第三方服务的设计、功能、结构或规格的任何更改导致的损失或损坏，\n" +
            "iii) 任何续订或终止第三方服务造成的损失或损坏，\n" +
            "iv) 因任何上传或披露您拥有的个人信息（无论是否有意，以及无论您是否知道此类个人信息可能通过互联网服务被披露和提供给全球未指定数量的第三方的风险而上传或披露了此类个人信息）而造成的损失或损坏，或\n" +
            "v) 由于使用您的计算机、硬件设备或软件而导致的任何故障或错误造成的损失或损坏。\n\n" +

            "7.本软件与 Exemplar 设备的连接。\n" +
            "当您试图将软件连接到您或任何其他第三方拥有、管理或控制的在线 Exemplar 设备时，Exemplar 将不承担任何故障、纠纷和相关损害赔偿责任。\n\n" +

            "8.有效期和终止。\n" +
            "本 EULA 在您接受后立即生效，除非您停止使用本软件，否则本协议应一直保持有效性。\n" +
            "但是，如果您违反任何规定，Exemplar 都可能会在不进行事先通知的情况下终止本 EULA。\n\n" +

            "9. 出口条例\n" +
            "您不得违反任何适用的法律或法规，出口或者再出口该软件或任何其副本或改编程序。\n\n" +

            "10. 适用法律・仲裁\n" +
            "此EULA受到中华人民共和国法律的制约。\n" +
            "凡因此EULA引起的或与此EULA有关的任何争议，均应提交中国国际经济贸易仲裁委员会，按照申请仲裁时该会现行有效的仲裁规则进行仲裁。仲裁裁决是终局的，对双方均有约束力。\n\n" +

            "11. 非法性\n" +
            "如果此EULA的任何条款整体或部分被宣告不合法或不可执行，该条款应当可分离并独立于此EULA的其他条款，其他条款和整个EULA的效力不应受到影响。\n\n" +

            "12. 第三方权利\n" +
            "此EULA的各个条款仅用于您和Exemplar之间有效，并非用于确立对其他任何人拥有的任何权益或执行权。\n\n" +

            "13. 个人许可\n" +
            "Exemplar在本协议下授予您的权利专属于您个人，您不得向任何第三方出让、转让或以其他方式移交软件或者本 EULA 的权利或义务或者在本协议项下授予的任何权利。\n\n" +

            "14. 第三方软件\n" +
            "该软件可能包含第三方软件和/或开源软件程序（统称为“第三方软件”）。\n" +
            "要获取第三方软件的详细信息，请参阅单独定义的条款和条件。\n\n" +

            "隐私政策\n" +
            "我们尊重您的个人隐私，Exemplar对个人数据的收集和使用会严格按照" +
            "最新发布的隐私条款（https://support.vendor-site.example/g/s/common/cn/cn/zh/privacy.html）来执行。" +
            "此隐私条款的所有内容和条件是EULA的一部分，并适用于您。";

        #endregion
    }
}
