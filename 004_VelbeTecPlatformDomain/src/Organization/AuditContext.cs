using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Organization;
