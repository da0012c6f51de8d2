#!/bin/bash
# Stand-in for Windows' auto log-on key HKLM\Software\Microsoft\Windows NT\CurrentVersion\Winlogon, which
# Windows always has and Mono's registry (files under /etc/mono/registry or ~/.mono/registry) lacks.
# Einstellungen > Auto-Login (PageAutoLogin) writes AutoAdminLogon, DefaultUserName, DefaultPassword and
# DefaultDomainName into it. This creates the key (empty; existing values stay) with Mono's own registry.
# The README's start command and the test build run it.
set -euo pipefail
csharp -e 'Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon").Close();'
